/*
 * Shows one drug either as a brief list or as a detail items control, chosen by the Type query
 * parameter. It also lets the user toggle whether the drug is collected and, in brief mode, submit
 * a single rating. Init requests the drug info; the reply fills the chosen view and, in brief
 * mode, then requests the current rating. That rating reply may add a rating row to the list and a
 * rate button to the application bar. The rating panel gridDrugMark opens from that button or row,
 * submits through RoundButton_Click, and is closed by the back key before the page is left.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using DorviDor.ListClass;
using System.Collections.ObjectModel;
using DorviDor.Util;
using DorviDor.UserControls;
using Microsoft.Phone.Shell;
using System.ComponentModel;

namespace DorviDor
{
    /// <summary>
    /// 药品详细信息类
    /// </summary>
    public partial class DrugInfo : BasePage
    {
        #region fields
        /// <summary>
        /// Brief-mode source: the drug info items, plus at most one rating row at the end.
        /// </summary>
        private ObservableCollection<DrugInfoItem> listSource = new ObservableCollection<DrugInfoItem>();
        private DrugInfoList drugInfoList;
        private DrugRateList drugRateList;
        /// <summary>
        /// Rating row from the rating reply, kept so a newly submitted rating can replace it.
        /// </summary>
        private DrugInfoItem rateItem;
        private string type;
        private int ID;
        /// <summary>
        /// Optional name; in detail mode the view scrolls to the item whose CnName equals it.
        /// </summary>
        private string scrollName;
        /// <summary>
        /// True once a rating exists for this drug; it blocks opening the rating panel and hides
        /// the rate button.
        /// </summary>
        private bool IsMark;
        private ApplicationBar appBar;
        /// <summary>
        /// Collection button whose text also serves as its state; see ibtnCollection_Click.
        /// </summary>
        private ApplicationBarIconButton ibtnCollection;
        /// <summary>
        /// Created only when the rating reply allows rating; removed after a successful rating.
        /// </summary>
        private ApplicationBarIconButton ibtnRate;
        #endregion
        /// <summary>
        /// 构造方法
        /// </summary>
        public DrugInfo()
        {
            InitializeComponent();

            
            // Cast to the concrete ApplicationBar so buttons can be added and removed later. Index
            // 0 is taken as the collection button that SetIconButton rewrites.
            appBar = base.ApplicationBar as ApplicationBar;
            ibtnCollection = appBar.Buttons[0] as ApplicationBarIconButton;

        }

        /// <summary>
        /// 加载完毕事件
        /// </summary>
        void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsInit)
            {
                Init();
            }

            // Runs on every Loaded, outside the IsInit guard, so the collection button shows the
            // stored state each time the page loads.
            SetIconButton();
        }

        /// <summary>
        /// 初始化页面（写在基类页面的loaded事件中 所以可以保存页面状态 只有载入一次即可）
        /// </summary>
        protected override void Init()
        {
            base.Init();

            // All three parameters are required; otherwise nothing loads and the progress bar
            // stays hidden.
            if (NavigationContext.QueryString.ContainsKey("Type") &&
                NavigationContext.QueryString.ContainsKey("ID") &&
                NavigationContext.QueryString.ContainsKey("ShowName"))
            {
                progressBar.Visibility = Visibility.Visible;
                //设置参数
                type = NavigationContext.QueryString["Type"];
                tbCnName.Text = NavigationContext.QueryString["ShowName"];
                ID = Convert.ToInt32(NavigationContext.QueryString["ID"]);
                // When ScrollName is absent, scrollName is left null.
                if (NavigationContext.QueryString.ContainsKey("ScrollName"))
                {
                    scrollName = NavigationContext.QueryString["ScrollName"];
                }
                //药品详情类
                drugInfoList = new DrugInfoList(type, ID);
                // Only "brief" and "detail" are handled. Any other type still sends the request
                // but makes neither view visible.
                if (type == "brief")
                {
                    listBox.Visibility = Visibility.Visible;
                    //绑定源
                    listBox.ItemsSource = listSource;
                }
                else if (type == "detail")
                {
                    itemsControl.Visibility = Visibility.Visible;
                    // Disables the tilt effect for the whole page in detail mode.
                    Util.TiltEffect.SetIsTiltEnabled(this, false);
                }
                //获取药品详情json
                if (drugInfoList != null)
                {
                    drugInfoList.Response += new DrugInfoList.ResponseDelegate(drugInfoList_Response);
                    drugInfoList.Error += drugInfoList_Error;
                    drugInfoList.GetList();
                }
            }
        }

        void drugInfoList_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            // The base error handling runs first on the calling thread; the UI work of hiding the
            // bar and going back is then queued to the UI thread.
            base.jsonAnalyzeHelper_Error(sender, e);
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Visibility = Visibility.Collapsed;
                NavigationService.GoBack();
            });
        }
        /// <summary>
        /// 响应药品详情成功
        /// </summary>
        private void drugInfoList_Response(object sender, DrugInfoList.ResonseEventArgs e)
        {
            // UI updates are queued to the dispatcher, while the rating request below starts at
            // once on the reply's thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (type == "brief")
                {
                    foreach (DrugInfoItem item in e.DrugInfoList)
                    {
                        listSource.Add(item);
                    }
                }
                else if (type == "detail")
                {
                    // Detail mode binds the reply's list directly instead of copying it, then
                    // scrolls to scrollName if it is present.
                    itemsControl.ItemsSource = e.DrugInfoList;
                    OffsetScrollViewer(e);
                }
                //关闭进度条
                progressBar.Visibility = Visibility.Collapsed;
            });

            //必须是药品简介页面才会获取评分
            if (type == "brief")
            {
                // The fill above is queued before this request is sent, so the rating row's own
                // queued update is added after the info items.
                drugRateList = new DrugRateList(ID);
                drugRateList.GetDrugRateResonse += new ListClass.DrugRateList.GetDrugRateResonseDelegate(drugRateList_GetDrugRateResonse);
                // Rating errors go to the override below, which hides the bar but stays on the
                // page, unlike drugInfoList_Error.
                drugRateList.Error += new JsonAnalyzeHelper.ErrorDelegate(jsonAnalyzeHelper_Error);
                //获取药品评分
                drugRateList.GetDrugRate();
            }
        }

        /// <summary>
        /// Hides the progress bar on the UI thread, then defers to the base error handling.
        /// </summary>
        protected override void jsonAnalyzeHelper_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Visibility = Visibility.Collapsed;
            });
            base.jsonAnalyzeHelper_Error(sender, e);
        }

        private void drugRateList_GetDrugRateResonse(object sender, ListClass.DrugRateList.GetDrugRateResonseEventArgs e)
        {
            // Set on the reply's thread before any UI work, and read later by the selection and
            // submit handlers.
            IsMark = e.IsMark;

            this.Dispatcher.BeginInvoke(() =>
            {
                //加载药品评分列表中
                if (e.Rate != 0)
                {
                    rateItem = e.RateItem;
                    listSource.Add(rateItem);
                }
                
                //如果通过医师认证且没有评分才可以添加“药品评分”按钮
                if (App.IsIdentify == "true" && !IsMark)
                {
                    // The button exists only for a verified user with no rating recorded.
                    ibtnRate = new ApplicationBarIconButton();
                    ibtnRate.IconUri = new Uri("/Imgs/appbar.favs.rest.png", UriKind.Relative);
                    ibtnRate.Text = "药品评分";
                    ibtnRate.Click += ibtnRate_Click;
                    appBar.Buttons.Add(ibtnRate);

                }

            });
        }

        void ibtnRate_Click(object sender, EventArgs e)
        {
            ToggleGridDrugMark();
        }
        /// <summary>
        /// Shows the rating panel if it is hidden and hides it otherwise; the rate button uses
        /// this.
        /// </summary>
        private void ToggleGridDrugMark()
        {
            if (gridDrugMark.Visibility == Visibility.Collapsed)
            {
                gridDrugMark.Visibility = Visibility.Visible;
            }
            else
            {
                gridDrugMark.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 当传入的数据存在指定名称的选项卡偏移到指定的选项卡位置
        /// </summary>
        private void OffsetScrollViewer(DrugInfoList.ResonseEventArgs e)
        {
            // i counts the items before the match. For example, if the third item matches, i is 2.
            double i = 0;
            bool isExist = false;
            foreach (DrugInfoItem item in e.DrugInfoList)
            {
                //简介中药品名和指定的名字相同 则垂直偏移
                if (item.CnName == scrollName)
                {
                    isExist = true;
                    break;
                }
                i++;
            }
            if (isExist)
            {
                ScrollViewer scroller = AppUtil.FindElementRecursive(itemsControl, typeof(ScrollViewer)) as ScrollViewer;
                // The item index i is passed as the vertical offset.
                scroller.ScrollToVerticalOffset(i);
            }
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            DrugInfoItem item = listBox.SelectedItem as DrugInfoItem;
            // The rating row is handled here and never reaches the shared navigation handler.
            if (item!=null&&item.IsRate)
            {
                if (App.IsIdentify == "true")
                {
                    if (IsMark)
                    {
                        MessageBox.Show("您已对该药品进行过评分。");
                    }
                    else
                    {
                        ToggleGridDrugMark();
                    }
                }
                else
                {
                    MessageBox.Show("需要通过医师认证才能对药品进行评分。");
                }
                // Clearing the selection lets the same row be tapped again. It also raises
                // SelectionChanged with no selected item, and that second pass skips this branch.
                listBox.SelectedIndex = -1;
                return;
            }
            // Any other item goes to the handler shared on BaseItem.
            BaseItem.listBox_SelectionChanged(sender, e);

        }
        private void SetIconButton()
        {
            // The collection state is read from DrugCollectionList by drug ID on each call.
            if (DrugCollectionList.GetIsCollection(ID))
            {
                ibtnCollection.Text = "取消收藏";
                ibtnCollection.IconUri = new Uri("/Imgs/appbar.deletecollect.png", UriKind.Relative);
            }
            else
            {
                ibtnCollection.Text = "添加收藏";
                ibtnCollection.IconUri = new Uri("/Imgs/appbar.collect.png", UriKind.Relative);
            }
        }

        private void ibtnCollection_Click(object sender, EventArgs e)
        {
            // The button text is the state, so these strings must stay identical to the ones
            // SetIconButton writes.
            if (ibtnCollection.Text == "添加收藏")
            {
                //添加收藏
                DrugCollectionList.AddCollection(ID, tbCnName.Text);
            }
            else
            {
                //删除收藏
                DrugCollectionList.DeleteCollection(ID);
            }
            // Re-reads the stored state so the text and icon follow the change just made.
            SetIconButton();
        }

        private void RoundButton_Click(object sender, RoutedEventArgs e)
        {
            // A Marked value of 0 means no star was chosen, so the panel just closes without a
            // request.
            if (starMark.Marked != 0)
            {
                // Rating is a one-time action, so it needs explicit confirmation; declining leaves
                // the panel open.
                if (AppUtil.boolMessageBox("药品评分", String.Format("确定要将{0}评为{1}分吗？\r注意：评分后将无法更改和再次评分。", tbCnName.Text, starMark.Marked)))
                {
                    progressBar.Visibility = Visibility.Visible;
                    gridDrugMark.Visibility = Visibility.Collapsed;
                    // Removed first, so a second submit after a failure is handled once.
                    drugRateList.SetDrugRateResonse -= new ListClass.DrugRateList.SetDrugRateResonseDelegate(drugRateList_SetDrugRateResonse);
                    drugRateList.SetDrugRateResonse += new ListClass.DrugRateList.SetDrugRateResonseDelegate(drugRateList_SetDrugRateResonse);
                    // drugRateList is assigned only in brief mode after the info reply, which is
                    // also where the rate button and rating row come from.
                    drugRateList.SetDrugRate(starMark.Marked);
                }
            }
            else
            {
                gridDrugMark.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// On success, the rate button is removed, IsMark is set, and the old rating row is
        /// replaced by the one in the reply. On failure the button stays, so the user can try
        /// again.
        /// </summary>
        void drugRateList_SetDrugRateResonse(object sender, ListClass.DrugRateList.SetDrugRateResonseEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar.Visibility = Visibility.Collapsed;
                    if (e.Success)
                    {
                        appBar.Buttons.Remove(ibtnRate);
                        IsMark = true;
                        if (rateItem != null)
                        {
                            listSource.Remove(rateItem);
                        }
                        listSource.Add(e.RateItem);
                    }
                    else
                    {
                        MessageBox.Show("评分失败");
                    }
                });
        }
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // With the rating panel open, the back key only closes the panel and the page stays.
            if (gridDrugMark.Visibility == Visibility.Visible)
            {
                e.Cancel = true;
                gridDrugMark.Visibility = Visibility.Collapsed;
            }
            
            // The base handler still runs and receives the Cancel value set above.
            base.OnBackKeyPress(e);
        }
    }
}
