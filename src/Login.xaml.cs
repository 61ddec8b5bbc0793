/*
 * Sign-in page that posts the device id, app code, user name and password to the single sign-on
 * login endpoint. The raw reply goes to JsonAnalyzeHelper, and both of its outcomes are marshalled
 * onto the UI thread through Dispatcher. On success the returned user name and token go to
 * App.Login and the page navigates back. The page also opens a browser for registration and asks
 * before quitting on the back key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using DorviDor.Util;
using DorviDor.Http;

namespace DorviDor
{
    public partial class Login : PhoneApplicationPage
    {
        public Login()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-empty; otherwise a prompt is shown and no request is sent.
            if (txtUserName.Text != "" && pbPassword.Password != "")
            {
                // The progress bar shown here is hidden again in both the success and the error
                // handler.
                progressBar.Visibility = Visibility.Visible;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("mc", App.DUID);
                param.Add("ac", App.AppCode);
                param.Add("u", txtUserName.Text);
                param.Add("p", pbPassword.Password);
                HttpRequestHelper httpRequestHelper = new HttpRequestHelper(UriString.SsoLogin, param, HttpRequestHelper.RequestMethod.POST);
                // The handler is attached before SendRequest so the reply already has a listener
                // when it arrives.
                httpRequestHelper.Response += new HttpRequestHelper.ResponseDelegate(httpRequestHelper_Response);
                httpRequestHelper.SendRequest();
            }
            else
            {
                MessageBox.Show("请输入账号和密码。");
            }
        }

        void httpRequestHelper_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            JsonAnalyzeHelper jsonAnalyzeHelper = new JsonAnalyzeHelper(e.Response);
            jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(jsonAnalyzeHelper_Success);
            jsonAnalyzeHelper.Error += new JsonAnalyzeHelper.ErrorDelegate(jsonAnalyzeHelper_Error);
            // The analyzer raises exactly one of Success or Error. Both handlers touch controls,
            // so each wraps its work in Dispatcher.BeginInvoke.
            jsonAnalyzeHelper.Analyze();
        }

        void jsonAnalyzeHelper_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    progressBar.Visibility = Visibility.Collapsed;
                    ErrorMessageHelper.Solution4Error(e.ErrorID);
                });
        }

        void jsonAnalyzeHelper_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            Dispatcher.BeginInvoke(
                () =>
                {
                    progressBar.Visibility = Visibility.Collapsed;
                    // A key missing from the JSON casts to null rather than throwing, so App.Login
                    // may receive null values.
                    App.Login((string)e.Json["username"], (string)e.Json["token"]);
                    // Goes back to the page that navigated here instead of pushing a new page.
                    NavigationService.GoBack();
                });
        }

        private void hlbRegister_Click(object sender, RoutedEventArgs e)
        {
            // The registration page gets the device id as uuid, so the server can relate the
            // sign-up to this device.
            string url = UriString.SsoRegister + "?app=drugs&source=wp7&uuid=" + App.DUID;
            WebBrowserTask webTask = new WebBrowserTask();
            webTask.Uri = new Uri(url);
            webTask.Show();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Leaving the login page means leaving the app. On "no" the navigation is cancelled so
            // the page stays.
            if (AppUtil.boolMessageBox("退出程序", "确定要退出用药助手吗？"))
            {
                App.Quit();
            }
            else
            {
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }

        private void txtUserName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the user name box moves focus to the password box, and Enter there moves it
            // to the login button.
            if (e.Key == Key.Enter)
                this.pbPassword.Focus();
        }

        private void pbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this.btnLogin.Focus();
        }
    }
}
