/*
 * A search box and result list that query drugs by name or by indication, depending on KeyType,
 * once typing pauses for about a second or Enter is pressed. A thread-pool timer checks every 500
 * ms for a pause, and GetList replaces drugList with a new request for each query. The reply
 * handlers ignore any sender that is no longer the current drugList, so only the latest search
 * fills the list. Scrolling asks the same drugList for more, and every change to isLoading is
 * reported to the host through the MainPage event. Setting IsNewLogin before Loaded clears the
 * previous search.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using DorviDor.ListClass;
using DorviDor.Util;

namespace DorviDor.UserControls
{
    /// <summary>
    /// 关键字搜索药品列表控件
    /// </summary>
    public partial class KeyListControl : UserControl
    {
        #region fields
        /// <summary>
        /// 药品列表归集
        /// </summary>
        private DrugList drugList;
        /// <summary>
        /// 药品列表是否还有下一页
        /// </summary>
        private bool searchDrugHasNextPage;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// 是否已初始化
        /// </summary>
        private bool isInit;
        /// <summary>
        /// 输入停顿检测计时器
        /// </summary>
        private Timer timer;
        /// <summary>
        /// listBox的source
        /// </summary>
        private ObservableCollection<BaseItem> listSource = new ObservableCollection<BaseItem>();
        /// <summary>
        /// 最后一次输入的时间
        /// </summary>
        private DateTime lastKeyDownTime = default(DateTime);
        /// <summary>
        /// 当前输入是否已查询
        /// </summary>
        private bool isSelect = true;
        /// <summary>
        /// 文本改变事件每次触发两遍 只处理其中一遍
        /// </summary>
        private bool handleTextChanged = true;
        #endregion

        /// <summary>
        /// 关键字类型
        /// </summary>
        public KeyTypes KeyType { get; set; }
        /// <summary>
        /// 再次登录标志
        /// </summary>
        public bool IsNewLogin { get; set; }

        /// <summary>
        /// Chooses which DrugList constructor argument receives the query text. The default value 0
        /// means DrugName unless the host sets it.
        /// </summary>
        public enum KeyTypes
        {
            DrugName = 0,
            Indication = 1,
        }

        public class MainPageEventArgs : EventArgs
        {
            public readonly bool IsLoading;
            public MainPageEventArgs(bool isLoading)
            {
                IsLoading = isLoading;
            }
        }

        public delegate void MainPageDelegate(object sender, MainPageEventArgs e);
        /// <summary>
        /// 加载状态改变通知
        /// </summary>
        public event MainPageDelegate MainPage;

        /// <summary>
        /// Raised on each loading flip; with no subscriber it does nothing.
        /// </summary>
        protected void OnMainPage(bool isLoading)
        {
            if (MainPage != null)
            {
                MainPage(this, new MainPageEventArgs(isLoading));
            }
        }

        public KeyListControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Init sets isInit itself, so the control wires its list, scroll paging and timer only
            // once.
            if (!isInit)
            {
                Init();
            }
            //再次登录则清空搜索内容
            if (IsNewLogin)
            {
                // Clearing the text raises TextChanged like typing does; GetList's length check
                // then skips the empty query.
                txtSelectKey.Text = "";
                listSource.Clear();
                searchDrugHasNextPage = false;
                IsNewLogin = false;
            }
        }

        private void Init()
        {
            isInit = true;
            listBox.ItemsSource = listSource;
            if (KeyType == KeyTypes.DrugName)
            {
                txtSelectKey.Hint = "药品名称或简称：阿司匹林 ASPL";
            }
            if (KeyType == KeyTypes.Indication)
            {
                txtSelectKey.Hint = "疾病名称：高血压、心衰";
            }
            //初始化listBox的ScrollChanged事件
            ListBoxScrollToDoSometing l = new ListBoxScrollToDoSometing(listBox);
            l.VerticalScroll += new ListBoxScrollToDoSometing.VerticalScrollDelegate(l_VerticalScroll);
            // The timer starts at once and repeats every 500 ms on a thread-pool thread. The
            // default lastKeyDownTime and the initial isSelect of true keep it idle until the user
            // types.
            timer = new Timer(new TimerCallback(timerCallback), null, 0, 500);
        }

        /// <summary>
        /// listBox滚动事件 判断是否获取药品下一页数据
        /// </summary>
        private void l_VerticalScroll(object sender, ListBoxScrollToDoSometing.ScrollEventArgs e)
        {
            if (searchDrugHasNextPage && drugList != null && !isLoading)
            {
                ToggleMainPageLoading();
                drugList.GetList();
            }
        }

        /// <summary>
        /// 按关键字请求药品列表
        /// </summary>
        private void GetList()
        {
            // Only texts of 2 to 17 characters are queried. For example, "A" or an 18-character
            // text is ignored and leaves the list as it was.
            if (txtSelectKey.Text.Length > 1 && txtSelectKey.Text.Length < 18)
            {
                // A request still pending keeps the loading state on; the handlers below drop its reply.
                if (!isLoading)
                    ToggleMainPageLoading();
                // Earlier results are dropped before the new query's results arrive.
                listSource.Clear();
                if (KeyType == KeyTypes.DrugName)
                {
                    drugList = new DrugList(txtSelectKey.Text, 0, "");
                }
                if (KeyType == KeyTypes.Indication)
                {
                    drugList = new DrugList("", 0, txtSelectKey.Text);
                }
                // Each new drugList gets its own handlers and replaced lists keep theirs, which is
                // why both handlers compare sender with the current drugList.
                drugList.Response += new DrugList.ResponseDelegate(drugList_Response);
                drugList.Error += new JsonAnalyzeHelper.ErrorDelegate(drugList_Error);
                drugList.GetList();
            }
        }

        /// <summary>
        /// 切换加载状态并通知主页面
        /// </summary>
        private void ToggleMainPageLoading()
        {
            isLoading = !isLoading;
            OnMainPage(isLoading);
        }

        private void drugList_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // An error from a replaced request is ignored, so it does not flip isLoading.
                if (sender != drugList)
                    return;
                ToggleMainPageLoading();
                ErrorMessageHelper.Solution4Error(e.ErrorID);
            });
        }

        /// <summary>
        /// 响应药品列表成功
        /// </summary>
        private void drugList_Response(object sender, DrugList.ResonseEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                //已被新的搜索替换的列表的结果不再显示
                if (sender != drugList)
                    return;
                foreach (DrugItem item in e.DrugList)
                {
                    listSource.Add(item);
                }
                //是否拥有下一页
                searchDrugHasNextPage = e.HasNextPage;
                // Ends the loading state begun by GetList or by the scroll handler.
                ToggleMainPageLoading();
            });
        }

        private void txtSelectKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag alternates, so only every other TextChanged records the time and marks the
            // input as not yet queried.
            if (handleTextChanged)
            {
                lastKeyDownTime = DateTime.Now;
                isSelect = false;
            }
            handleTextChanged = !handleTextChanged;
        }

        /// <summary>
        /// 输入停顿一秒后自动查询
        /// </summary>
        private void timerCallback(object state)
        {
            // For example, with the last keystroke at t = 0.2 s, the first tick at or after 1.2 s
            // queries. isSelect is set on the timer thread before the query is queued, so later
            // ticks do not queue it again.
            if (DateTime.Now >= lastKeyDownTime.AddSeconds(1) && !isSelect)
            {
                isSelect = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    GetList();
                });
            }
        }

        /// <summary>
        /// listBox值改变事件
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BaseItem.listBox_SelectionChanged(sender, e);
        }

        private void txtSelectKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marks the input as queried, so the timer does not run the same query a second
                // time.
                isSelect = true;
                GetList();
                // Moves focus off the text box to the list.
                listBox.Focus();
            }
        }

        /// <summary>
        /// 滑动列表时收起输入框键盘
        /// </summary>
        private void listBox_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            PhoneTextBox textBox = FocusManager.GetFocusedElement() as PhoneTextBox;
            // Only focus held by this control's own search box is moved to the list.
            if (textBox != null && textBox.Name == "txtSelectKey")
            {
                listBox.Focus();
            }
        }
    }
}
