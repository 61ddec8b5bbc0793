/*
 * Keeps the app's login state in static fields that other code reads, and mirrors it in
 * isolated-storage settings. Application_Launching restores IsLogin and Token from settings. The
 * constructor builds the frame. When the frame's first page has been shown,
 * CompleteInitializePhoneApplication makes the frame the root visual and opens the login page over
 * it unless IsLogin is "true". Login and Logout update the fields and the stored keys together and
 * save at once; Closing saves again.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace DorviDor
{
    public partial class App : Application
    {
        /// <summary>
        /// 是否已登录（"true"/"false"）
        /// </summary>
        public static string IsLogin = "false";
        /// <summary>
        /// 是否刚启动或刚注销（尚未初始化）
        /// </summary>
        public static bool IsLaunching;
        /// <summary>
        /// 是否通过医师认证（"true"/"false"）
        /// </summary>
        public static string IsIdentify = "false";
        /// <summary>
        /// 登录令牌
        /// </summary>
        public static string Token = "";
        /// <summary>
        /// 设备ID
        /// </summary>
        public static string DUID = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
        /// <summary>
        /// 应用代码
        /// </summary>
        public static string AppCode = "drugs";
        /// <summary>
        /// 药品详情解密密钥
        /// </summary>
        public static string MasterPassword = "DorviDor#Drugs2012";

        /// <summary>
        /// Shared by every static method here; assignments change the in-memory settings, and
        /// SaveSettings writes them to isolated storage.
        /// </summary>
        private static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
        }

        /// <summary>
        /// 首页显示后，未登录则在其上打开登录页
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            RootVisual = RootFrame;
            // Unhooked before navigating, because the Login navigation raises Navigated again;
            // with the handler still attached it would open the login page over and over.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
            if (IsLogin != "true")
                RootFrame.Navigate(new Uri("/Login.xaml", UriKind.Relative));
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            IsLaunching = true;
            object value;
            // Login and Logout always write IsLogin and Token together, so once IsLogin exists the
            // Token lookup finds its key.
            if (settings.TryGetValue("IsLogin", out value))
            {
                IsLogin = (string)value;
                Token = (string)settings["Token"];
            }
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// 保存登录状态
        /// </summary>
        public static void Login(string username, string token)
        {
            IsLogin = "true";
            Token = token;
            settings["IsLogin"] = IsLogin;
            settings["UserName"] = username;
            settings["Token"] = token;
            // Saved right away, so the stored login doesn't depend on the Closing handler running.
            SaveSettings();
        }

        /// <summary>
        /// 清除登录状态并回到登录页
        /// </summary>
        public static void Logout()
        {
            IsLogin = "false";
            // Marks the app as not initialised again, the same state it has just after launch.
            IsLaunching = true;
            Token = "";
            settings["IsLogin"] = IsLogin;
            settings["Token"] = Token;
            SaveSettings();
            ((App)Current).RootFrame.Navigate(new Uri("/Login.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public static void Quit()
        {
            Current.Terminate();
        }

        public static void SaveSettings()
        {
            settings.Save();
        }
    }
}
