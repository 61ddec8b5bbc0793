/*
 * Shows the children of one category or, when it has none, a paged list of its drugs, in one list
 * box whose source collection holds both kinds of item. Init runs once from Loaded, reads ID and
 * ShowName from the query string and requests the category list. The category reply either fills
 * the list with child categories or wires scroll paging and requests the first drug page. The
 * isLoading flag is shared by every handler and lets a scroll start a request only when none is
 * pending. Any error shows a message and navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using DorviDor.ListClass;
using DorviDor.Util;

namespace DorviDor
{
    /// <summary>
    /// 分类子项
    /// </summary>
    public partial class CategoryFormItem : BasePage
    {
        /// <summary>
        /// listBox的source
        /// </summary>
        private ObservableCollection<BaseItem> listSource = new ObservableCollection<BaseItem>();
        /// <summary>
        /// 分类ID
        /// </summary>
        private int categoryID;
        /// <summary>
        /// 分类列表归集
        /// </summary>
        private CategoryList categoryList;
        /// <summary>
        /// 药品列表归集
        /// </summary>
        private DrugList drugList;
        /// <summary>
        /// 药品列表是否还有下一页
        /// </summary>
        private bool SearchDrugHasNextPage;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Tray indicator that ToggleLoading shows or hides; it is created at the start of Init so
        /// it exists before any handler can toggle it.
        /// </summary>
        private SystemTrayProgressIndicator indicator;
        public CategoryFormItem()
        {
            InitializeComponent();
        }

        void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs only while IsInit is false, so a repeated Loaded does not request the list
            // again and append it a second time.
            if (!IsInit)
            {
                Init();
            }
        }

        protected override void Init()
        {
            indicator = new SystemTrayProgressIndicator();

            base.Init();
            // Without both parameters nothing is requested, the list stays empty and isLoading
            // stays false.
            if (NavigationContext.QueryString.ContainsKey("ID") && NavigationContext.QueryString.ContainsKey("ShowName"))
            {
                //进入加载状态（只改变标志 不显示托盘提示）
                isLoading = !isLoading;
                // The page progress bar covers the first load; the category reply, the drug reply
                // and the error handler all collapse it.
                progressBar.Visibility = Visibility.Visible;

                // The source is bound before the request starts, so items the handlers add appear
                // as they arrive.
                listBox.ItemsSource = listSource;
                //解析传递参数 ID
                categoryID = Convert.ToInt32(NavigationContext.QueryString["ID"]);
                PageTitle.Text = NavigationContext.QueryString["ShowName"];
                //分类列表实例
                categoryList = new CategoryList(categoryID);
                // Both events are subscribed before GetList, so the reply is handled however soon
                // it comes back.
                categoryList.Response += categoryList_Response;
                categoryList.Error += BaseList_Error;
                categoryList.GetList();
            }
        }

        void BaseList_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            // Runs on the UI thread. ToggleLoading flips isLoading back, usually from true to
            // false, then the error message is shown and the page is left.
            this.Dispatcher.BeginInvoke(() =>
            {
                ToggleLoading();
                progressBar.Visibility = Visibility.Collapsed;
                ErrorMessageHelper.Solution4Error(e.ErrorID);
                NavigationService.GoBack();
            });
        }

        /// <summary>
        /// 切换加载状态
        /// </summary>
        private void ToggleLoading()
        {
            // Toggles instead of setting, so each request start must be matched by exactly one
            // completion. For example, Init sets true, the first drug page sets false, a scroll
            // sets true, and the next page sets false.
            isLoading = !isLoading;
            indicator.IsVisible(isLoading);
        }
        /// <summary>
        /// 响应分类列表成功
        /// </summary>
        private void categoryList_Response(object sender, CategoryList.ResonseEventArgs e)
        {
            // Marshalled to the UI thread because listSource is bound to the list box.
            this.Dispatcher.BeginInvoke(() =>
            {
                //判断是否是父分类  如果是父分类那么按照下一层分类加载
                if (e.ContainChild)
                {
                    // Child categories come in one reply. Loading ends here and no scroll paging
                    // is wired for them.
                    foreach (CategoryItem item in e.CategoryListOfFirstChild)
                    {
                        listSource.Add(item);
                    }
                    ToggleLoading();
                    progressBar.Visibility = Visibility.Collapsed;
                }
                //不是父分类  则加载药品列表
                else
                {
                    //初始化listBox的ScrollChanged事件
                    ListBoxScrollToDoSometing l = new ListBoxScrollToDoSometing(listBox);
                    // Scroll paging is wired only on this branch, so it exists only for drug
                    // lists.
                    l.VerticalScroll += l_VerticalScroll;

                    //响应药品列表成功
                    drugList = new DrugList("", categoryID, "");
                    // isLoading stays true from Init until this first drug page arrives, so
                    // scrolling cannot ask for a page before then.
                    drugList.Response += drugList_Response;
                    drugList.Error += BaseList_Error;
                    //请求药品列表数据
                    drugList.GetList();
                }
            });

        }
        /// <summary>
        /// listBox滚动事件 判断是否获取药品下一页数据
        /// </summary>
        void l_VerticalScroll(object sender, Util.ListBoxScrollToDoSometing.ScrollEventArgs e)
        {
            // Asks for another page only when the last reply reported one, a drug list exists, and
            // no request is pending; the same drugList is asked again.
            if (SearchDrugHasNextPage && drugList != null && !isLoading)
            {
                ToggleLoading();
                drugList.GetList();
            }
        }
        /// <summary>
        /// 响应药品列表成功
        /// </summary>
        private void drugList_Response(object sender, DrugList.ResonseEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // Items are appended, so successive pages build up in the order their replies
                // arrive.
                foreach (DrugItem item in e.DrugList)
                {
                    listSource.Add(item);
                }
                //是否拥有下一页
                SearchDrugHasNextPage = e.HasNextPage;
                // Ends the loading state begun either in Init or by the scroll handler.
                ToggleLoading();

                progressBar.Visibility = Visibility.Collapsed;
            });
        }
        /// <summary>
        /// listBox值改变事件
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection of either item type goes to the handler shared on BaseItem.
            BaseItem.listBox_SelectionChanged(sender, e);
        }
    }
}
