/*
 * Shows a relative URL in a WebBrowser under a title, both taken from the navigation query.
 * Notifications from the page's script are turned into phone tasks. Loaded runs Init only once,
 * guarded by the inherited IsInit flag. Script values are acted on only while the title is the
 * about page's text.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace DorviDor
{
    public partial class Web : BasePage
    {
        public Web()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 页面初始化时执行
        /// </summary>

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the user returns to the page, so the flag stops the
            // navigation from repeating.
            if (!IsInit)
            {
                Init();
            }
        }


        protected override void Init()
        {
            base.Init();
            // Both Url and ShowName must be present; otherwise the browser stays empty and the
            // title keeps its default text.
            if (this.NavigationContext.QueryString.ContainsKey("Url") && this.NavigationContext.QueryString.ContainsKey("ShowName"))
            {
                string url = this.NavigationContext.QueryString["Url"];
                PageTitle.Text = this.NavigationContext.QueryString["ShowName"];
                // Url must be a relative address; an absolute one makes the Uri constructor throw.
                webBrowser.Navigate(new System.Uri(url, System.UriKind.Relative));
            }
        }

        private void webBrowser_ScriptNotify(object sender, Microsoft.Phone.Controls.NotifyEventArgs e)
        {
            if (PageTitle.Text == "关于我们")
            {
                // The three checks are independent, so a value that matches more than one of them
                // starts more than one task. A value containing "http" must also parse as an
                // absolute URI.
                if (e.Value.IndexOf("http") != -1)
                {
                    WebBrowserTask web = new WebBrowserTask();
                    web.Uri = new System.Uri(e.Value);
                    web.Show();
                }
                if (e.Value.IndexOf("@") != -1)
                {
                    EmailComposeTask ect = new EmailComposeTask();
                    ect.To = e.Value;
                    ect.Subject = "";
                    ect.Body = "";
                    ect.Show();
                }
                // A value containing "0571" is dialed exactly as given.
                if (e.Value.IndexOf("0571") != -1)
                {
                    PhoneCallTask pct = new PhoneCallTask();
                    pct.DisplayName = "示例无线产品团队";
                    pct.PhoneNumber = e.Value;
                    pct.Show();
                }
            }
        }
    }
}
