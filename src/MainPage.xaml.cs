/*
 * Main page that, on a launch with a stored login, starts an init call and then, only if that
 * succeeds, a version check, and in parallel loads the user's saved drug list. Logout and quit
 * never act at once: each asks DrugCollectionList to save first, and the Types value carried back
 * in its Response event picks what happens next. A single tray progress indicator is shared by the
 * DrugName and Indication controls through their MainPage events. Server replies run through
 * JsonAnalyzeHelper, and work that touches controls is marshalled with Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using DorviDor.Util;
using DorviDor.ListClass;
using DorviDor.Http;
using DorviDor.UserControls;
using System.ComponentModel;
using Microsoft.Phone.Tasks;

namespace DorviDor
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Created once in Init and toggled by the loading state that either list control reports.
        /// </summary>
        SystemTrayProgressIndicator indicator;
        /// <summary>
        /// Assigned only in InitDrugCollection. The back key and logout paths call
        /// SaveDrugCollection on it.
        /// </summary>
        DrugCollectionList drugCollectionList;

        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // App.IsLogin is compared as the string "true". IsLaunching is cleared only in
            // InitLogin_Success, so a failed init leaves it set and the next navigation here
            // repeats the whole sequence.
            if (App.IsLaunching && App.IsLogin == "true")
            {
                InitLogin();
                InitDrugCollection();
                DrugName.IsNewLogin = true;
                Indication.IsNewLogin = true;
            }
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // IsInit guards Init so that handlers are not attached twice when the page is loaded
            // again.
            if (!IsInit)
                Init();
        }

        protected override void Init()
        {
            base.Init();
            indicator = new SystemTrayProgressIndicator();
            // Both controls share one handler, so whichever reports last decides whether the
            // indicator shows.
            DrugName.MainPage += new UserControls.KeyListControl.MainPageDelegate(DrugName_MainPage);
            Indication.MainPage += new UserControls.KeyListControl.MainPageDelegate(DrugName_MainPage);
        }

        void DrugName_MainPage(object sender, UserControls.KeyListControl.MainPageEventArgs e)
        {
            this.indicator.IsVisible(e.IsLoading);
        }

        #region 读取用户收藏药品表
        /// <summary>
        /// 读取用户收藏药品表
        /// </summary>
        private void InitDrugCollection()
        {
            // The bar stays visible until a Load response or an error arrives.
            waitProgressBar.Visibility = Visibility.Visible;
            drugCollectionList = new DrugCollectionList();
            drugCollectionList.Response += new DrugCollectionList.ResponseDelegate(drugCollectionList_Response);
            drugCollectionList.Error += new Util.JsonAnalyzeHelper.ErrorDelegate(drugCollectionList_Error);
            drugCollectionList.Init();
        }

        void drugCollectionList_Error(object sender, Util.JsonAnalyzeHelper.ErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    waitProgressBar.Visibility = Visibility.Collapsed;
                    ErrorMessageHelper.Solution4Error(e.ErrorID);
                });
        }

        void drugCollectionList_Response(object sender, DrugCollectionList.ResonseEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    // A Load reply only hides the bar. For SaveAndLogout the bar stays up through
                    // the logout request and is hidden in Logout_Response. For SaveAndQuit,
                    // settings are saved before the app exits.
                    if (e.Type == DrugCollectionList.Types.Load)
                        this.waitProgressBar.Visibility = Visibility.Collapsed;

                    if (e.Type == DrugCollectionList.Types.SaveAndLogout)
                        this.Logout();

                    if (e.Type == DrugCollectionList.Types.SaveAndQuit)
                    {
                        App.SaveSettings();
                        App.Quit();
                    }
                });
        }
        #endregion

        #region 检查版本
        /// <summary>
        /// 检查版本
        /// </summary>
        private void CheckVersion()
        {
            // The basic parameters plus package=wp7 identify the platform for the version query.
            Dictionary<string,string> param = HttpRequestHelper.GetBasicParamsDictionary();
            param.Add("package","wp7");
            HttpRequestHelper requestHelper = new HttpRequestHelper(UriString.ApiCheckVersion, param, HttpRequestHelper.RequestMethod.POST);
            requestHelper.Response += new HttpRequestHelper.ResponseDelegate(CheckVersion_Response);
            requestHelper.SendRequest();
        }

        void CheckVersion_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            JsonAnalyzeHelper jsonAnalyzeHelper = new JsonAnalyzeHelper(e.Response);
            jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(CheckVersion_Success);
            // Failures share the page's common error handler with the logout flow.
            jsonAnalyzeHelper.Error += new JsonAnalyzeHelper.ErrorDelegate(jsonAnalyzeHelper_Error);
            jsonAnalyzeHelper.Analyze();
        }

        void CheckVersion_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    Newtonsoft.Json.Linq.JToken outToken;
                    // A reply without have_update, or with have_update false, shows nothing. Only
                    // a true value leads to the prompt.
                    if (e.Json.TryGetValue("have_update", out outToken))
                    {
                        bool haveUpdate = (bool)outToken;
                        if (haveUpdate)
                        {
                            string version = (string)e.Json["version"];
                            string message = (string)e.Json["message"];
                            string url = (string)e.Json["url"];

                            string str = string.Format("用药助手出新版本啦！\r新版本{0}简要：\r{1}", version, message);
                            if (AppUtil.boolMessageBox("版本更新", str))
                            {
                                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                                marketplaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
                                marketplaceDetailTask.Show();
                            }
                        }
                    }
                });
        }
        #endregion

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Cancel is set first so the page never leaves directly. Exiting happens later,
            // through the SaveAndQuit response, after the list has been saved.
            e.Cancel = true;
            if (AppUtil.boolMessageBox("退出程序", "确定要退出用药助手吗？"))
            {
                waitProgressBar.Visibility = Visibility.Visible;
                // The quit continues in drugCollectionList_Response once the save reports back.
                this.drugCollectionList.SaveDrugCollection(DrugCollectionList.Types.SaveAndQuit);
            }
            base.OnBackKeyPress(e);
        }

        private void Logout_Click(object sender, EventArgs e)
        {
            if (AppUtil.boolMessageBox("注销", "确定要注销吗？"))
            {
                waitProgressBar.Visibility = Visibility.Visible;
                // Logout waits for the saved list. The SaveAndLogout response then calls Logout.
                this.drugCollectionList.SaveDrugCollection(DrugCollectionList.Types.SaveAndLogout);
            }
        }

        #region 注销
        /// <summary>
        /// 注销
        /// </summary>
        private void Logout()
        {
            Dictionary<string, string> param = HttpRequestHelper.GetBasicParamsDictionary();
            HttpRequestHelper requestHelper = new HttpRequestHelper(UriString.SsoLogout, param, HttpRequestHelper.RequestMethod.POST);
            requestHelper.Response += new HttpRequestHelper.ResponseDelegate(Logout_Response);
            requestHelper.SendRequest();
        }

        void Logout_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    // The whole analysis runs on the UI thread here, and the bar is hidden before
                    // the outcome is known.
                    waitProgressBar.Visibility = Visibility.Collapsed;
                    JsonAnalyzeHelper jsonAnalyzeHelper = new JsonAnalyzeHelper(e.Response);
                    jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(Logout_Success);
                    jsonAnalyzeHelper.Error += new JsonAnalyzeHelper.ErrorDelegate(jsonAnalyzeHelper_Error);
                    jsonAnalyzeHelper.Analyze();
                });
        }

        void Logout_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            // The local logout happens only when the server confirms. On an error the user stays
            // logged in.
            App.Logout();
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>
        private void InitLogin()
        {
            Dictionary<string, string> param = HttpRequestHelper.GetBasicParamsDictionary();
            // Validates the stored session with the server at launch.
            HttpRequestHelper requestHelper = new HttpRequestHelper(UriString.ApiInit, param, HttpRequestHelper.RequestMethod.POST);
            requestHelper.Response += new HttpRequestHelper.ResponseDelegate(InitLogin_Response);
            requestHelper.SendRequest();
        }

        void InitLogin_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            JsonAnalyzeHelper jsonAnalyzeHelper = new JsonAnalyzeHelper(e.Response);
            jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(InitLogin_Success);
            jsonAnalyzeHelper.Error += new JsonAnalyzeHelper.ErrorDelegate(InitLogin_Error);
            jsonAnalyzeHelper.Analyze();
        }

        /// <summary>
        /// -200 (no network) and -201 (empty or non-JSON reply) come from JsonAnalyzeHelper and
        /// keep the local login. Any other error code, which the server sent, forces a local
        /// logout.
        /// </summary>
        void InitLogin_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    this.jsonAnalyzeHelper_Error(sender, e);
                    if (e.ErrorID != -200 && e.ErrorID != -201)
                        App.Logout();
                });
        }

        void InitLogin_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            App.IsLaunching = false;
            // A JSON boolean prints as "True" or "False", so lowering it yields "true" or "false".
            App.IsIdentify = e.Json["identify"].ToString().ToLower();
            // Chaining the version check here means it runs only after init succeeds.
            CheckVersion();
        }
        #endregion

        private void AboutUs_Click(object sender, EventArgs e)
        {
            // The Web page receives the page path and the display title as query parameters.
            base.NavigationService.Navigate(new Uri("/Web.xaml?Url=/Html/about.html&ShowName=关于我们", UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            base.NavigationService.Navigate(new Uri("/DrugCollection.xaml", UriKind.Relative));
        }


    }
}
