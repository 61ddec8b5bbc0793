// Stand-in for the Windows Phone host: the phone SDK and toolkit types (Microsoft.Phone.*) that
// the app uses, with just enough behaviour for the app's own code to run on the device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public Shell.ApplicationBar ApplicationBar { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void BackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
    }

    /// <summary>The app's frame: a stack of pages, navigated on the UI thread as on the phone.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Root;
        internal readonly Stack<PhoneApplicationPage> Pages = new Stack<PhoneApplicationPage>();
        public event NavigatedEventHandler Navigated;

        public PhoneApplicationFrame() { Root = this; }

        public bool CanGoBack => Pages.Count > 1;

        /// <summary>
        /// Always returns true and only queues the page change. No Navigating event is raised and
        /// nothing can cancel it, unlike the phone's frame.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                string[] parts = source.OriginalString.Split('?');
                var assembly = Application.Current.GetType().Assembly;
                string typeName = XamlLoader.ClassOf(assembly.GetManifestResourceStream(parts[0].TrimStart('/')));
                PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(typeName));
                page.NavigationContext = new NavigationContext();
                page.NavigationService = new NavigationService(this);
                if (parts.Length > 1)
                    foreach (string pair in parts[1].Split('&'))
                    {
                        int i = pair.IndexOf('=');
                        page.NavigationContext.QueryString[pair.Substring(0, i)] = Uri.UnescapeDataString(pair.Substring(i + 1));
                    }
                Pages.Push(page);
                Show(source);
            });
            return true;
        }

        /// <summary>
        /// Pops without checking CanGoBack, unlike the phone's frame, which throws
        /// InvalidOperationException when there is no page to go back to.
        /// </summary>
        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                Pages.Pop();
                Show(null);
            });
        }

        private void Show(Uri uri)
        {
            PhoneApplicationPage page = Pages.Peek();
            Content = page;
            // A back step passes a null Uri here, while the phone gives the Uri of the page
            // returned to.
            NavigationEventArgs e = new NavigationEventArgs(uri);
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }
    }

    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value) { Value = value; }
        public string Value { get; }
    }

    /// <summary>The browser control: shows the text of a page of the app's content.</summary>
    public class WebBrowser : Control
    {
        public bool IsScriptEnabled { get; set; }
        public Uri Source { get; private set; }
        internal string Text = "";
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            Source = uri;
            // Keeps only the text of the file in the program's folder, with the head and tags
            // removed. Nothing is rendered and no script runs, unlike the phone's browser.
            string html = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, uri.OriginalString.TrimStart('/')));
            html = Regex.Replace(html, "<head>.*</head>|<[^>]*>", "\n", RegexOptions.Singleline);
            Text = Regex.Replace(html, @"\s*\n\s*", "\n").Trim();
        }

        internal void Notify(string value) => ScriptNotify?.Invoke(this, new NotifyEventArgs(value));
    }

    /// <summary>The toolkit's text box with a hint.</summary>
    public class PhoneTextBox : TextBox
    {
        public string Hint { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ProgressIndicator
    {
        private bool isVisible;
        public string Text { get; set; }
        public bool IsIndeterminate { get; set; }
        /// <summary>The device prints the tray when the indicator comes on.</summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (value && !isVisible)
                    Console.WriteLine("[托盘] " + Text.Trim());
                isVisible = value;
            }
        }
    }

    public static class SystemTray
    {
        public static double Opacity { get; set; } = 1;
        public static bool IsVisible { get; set; }
        public static ProgressIndicator ProgressIndicator { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// Each task's Show only prints a line instead of opening another app, and EmailComposeTask
        /// prints only To.
        /// </summary>
        public void Show() => Console.WriteLine("[任务] 浏览器打开 " + Uri);
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => Console.WriteLine("[任务] 写邮件给 " + To);
    }

    public class PhoneCallTask
    {
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public void Show() => Console.WriteLine("[任务] 拨打电话 " + DisplayName + " " + PhoneNumber);
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() => Console.WriteLine("[任务] 应用市场打开 " + ContentIdentifier);
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        /// <summary>The machine's real network state.</summary>
        public static bool IsNetworkAvailable => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>"DeviceUniqueId": a hash that stays the same on this machine.</summary>
        public static object GetValue(string propertyName) =>
            System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(propertyName + Environment.MachineName));
    }
}
