// Stand-in for the Windows Phone host: the device. A console that starts the app, runs its UI
// thread, takes a person's commands from standard input and prints the screen as text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Host
{
    public static class Device
    {
        /// <summary>The setting that points the app's two servers at the server stand-in.</summary>
        public const string ServerSetting = "MEDREF_SERVER";

        public static void Run(Func<Application> createApp)
        {
            Console.InputEncoding = Console.OutputEncoding = System.Text.Encoding.UTF8;
            string server = Environment.GetEnvironmentVariable(ServerSetting) ?? "http://127.0.0.1:5080";
            WebRequest.RegisterPrefix("http://drugs.medref.example/", new Forward(server));
            WebRequest.RegisterPrefix("https://auth.medref.example/", new Forward(server));

            Application app = createApp();
            foreach (object o in app.ApplicationLifetimeObjects)
                (o as PhoneApplicationService)?.RaiseLaunching();
            // The first page is always /MainPage.xaml here, while the phone takes the start page
            // from the app's manifest.
            PhoneApplicationFrame.Root.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Settle(0);
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (line.Trim() == "")
                    continue;
                string[] words = line.Trim().Split(' ', 3);
                double seconds = 0;
                Dispatcher.UI.BeginInvoke(() =>
                {
                    try { seconds = Execute(words); }
                    catch (ArgumentException e) { Console.WriteLine("[命令错误] " + e.Message); }
                });
                Settle(0);
                Settle(seconds);
                Print();
            }
        }

        /// <summary>Runs queued work and waits for the replies of pending requests, and then for the given seconds more.</summary>
        private static void Settle(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                if (Dispatcher.UI.Queue.TryTake(out Action action, 20))
                {
                    try { action(); }
                    catch (Exception e)
                    {
                        Console.WriteLine("[程序崩溃] " + e);
                        Environment.Exit(1);
                    }
                }
                else if (Forward.Pending == 0 && DateTime.Now >= end)
                    return;
            }
        }

        private static PhoneApplicationPage Page => PhoneApplicationFrame.Root.Pages.Peek();

        private static double Execute(string[] words)
        {
            string arg = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                case "tap":
                    (Tree(Page).OfType<ButtonBase>().FirstOrDefault(b => Equals(b.Content, arg)) ?? (ButtonBase)Find(arg)).OnClick();
                    break;
                case "type":
                    Control box = (Control)Find(arg);
                    if (box is PasswordBox password)
                        password.Password = rest;
                    else
                        ((TextBox)box).Text = rest;
                    box.Focus();
                    break;
                case "key":
                    ((UIElement)Find(arg)).RaiseKeyDown(Enum.Parse<Key>(rest));
                    break;
                case "select":
                    ((ListBox)Find(arg)).SelectedIndex = int.Parse(rest);
                    break;
                case "scroll":
                    ListBox list = (ListBox)Find(arg);
                    list.RaiseManipulationStarted();
                    ScrollBar bar = Tree(list).OfType<ScrollBar>().First(b => b.Orientation == Orientation.Vertical);
                    bar.Maximum = list.Items.Count;
                    bar.Value = bar.Maximum;
                    break;
                case "appbar":
                case "menu":
                    ApplicationBar appBar = Page.ApplicationBar ?? throw new ArgumentException("页面没有应用栏");
                    var items = (words[0] == "appbar" ? appBar.Buttons : appBar.MenuItems).Cast<ApplicationBarMenuItem>().ToList();
                    (int.TryParse(arg, out int i) ? items[i] : items.First(m => m.Text == arg)).RaiseClick();
                    break;
                case "back":
                    CancelEventArgs e = new CancelEventArgs();
                    Page.BackKeyPress(e);
                    if (!e.Cancel)
                    {
                        if (PhoneApplicationFrame.Root.CanGoBack)
                            PhoneApplicationFrame.Root.GoBack();
                        else
                            Application.Current.Terminate();
                    }
                    break;
                case "notify":
                    ((WebBrowser)Find(arg)).Notify(rest);
                    break;
                case "wait":
                    return arg == "" ? 1 : double.Parse(arg);
                case "show":
                    break;
                default:
                    Console.WriteLine("[命令] tap 名称|文字, type 名称 文字, key 名称 Enter, select 列表 序号, scroll 列表, appbar 序号|文字, menu 序号|文字, back, notify 浏览器 值, wait 秒, show");
                    break;
            }
            return 0;
        }

        /// <summary>An element by its name on the page; "A/B" is B inside the user control A.</summary>
        private static object Find(string path)
        {
            object found = Page;
            foreach (string name in path.Split('/'))
                found = ((FrameworkElement)found).FindName(name) ?? throw new ArgumentException("页面上没有 " + path);
            return found;
        }

        private static IEnumerable<UIElement> Tree(UIElement e) =>
            new[] { e }.Concat(e.VisualChildren.SelectMany(Tree));

        private static void Print()
        {
            List<string> lines = new List<string> { "==== " + Page.GetType().Name + " ====" };
            Print(Page, "", lines);
            ProgressIndicator indicator = SystemTray.ProgressIndicator;
            if (SystemTray.IsVisible && indicator != null && indicator.IsVisible)
                lines.Add("[托盘] " + indicator.Text.Trim());
            if (Page.ApplicationBar != null)
            {
                int i = 0;
                foreach (ApplicationBarIconButton b in Page.ApplicationBar.Buttons)
                    lines.Add("[appbar " + i++ + "] " + b.Text + (File.Exists(Path.Combine(AppContext.BaseDirectory, b.IconUri.OriginalString.TrimStart('/'))) ? "" : " (图标缺失)"));
                i = 0;
                foreach (ApplicationBarMenuItem m in Page.ApplicationBar.MenuItems)
                    lines.Add("[menu " + i++ + "] " + m.Text);
            }
            Console.WriteLine(string.Join("\n", lines));
            Console.Out.Flush();
        }

        private static void Print(UIElement e, string path, List<string> lines)
        {
            if (e == null || e.Visibility == Visibility.Collapsed)
                return;
            string name = path + (e as FrameworkElement)?.Name;
            string focus = FocusManager.Focused == e ? "*" : "";
            switch (e)
            {
                case TextBlock t:
                    if (t.Text != "")
                        lines.Add(t.Text);
                    return;
                case PasswordBox p:
                    lines.Add(focus + "[" + name + "] " + new string('*', p.Password.Length));
                    return;
                case TextBox t:
                    lines.Add(focus + "[" + name + "] " + (t.Text == "" && t is PhoneTextBox h ? "(" + h.Hint + ")" : t.Text));
                    return;
                case ButtonBase b:
                    lines.Add(focus + (name == path ? "<" + b.Content + ">" : "<" + name + "> " + b.Content));
                    return;
                case ProgressBar:
                    lines.Add("[进度条]");
                    return;
                case WebBrowser w:
                    lines.Add("[" + name + "] " + w.Source);
                    lines.Add(w.Text);
                    return;
                case ScrollViewer s when s.VerticalOffset > 0:
                    lines.Add("(滚动到第" + s.VerticalOffset + "项)");
                    break;
                case ItemsPresenter items:
                    int i = 0;
                    foreach (UIElement item in items.VisualChildren)
                    {
                        List<string> itemLines = new List<string>();
                        Print(item, path, itemLines);
                        lines.Add("  " + (items.Owner is ListBox ? "[" + i++ + "] " : "") + string.Join(" | ", itemLines));
                    }
                    return;
                case UserControl u when !(u is Page) && u.Name != null:
                    path = name + "/";
                    break;
            }
            foreach (UIElement child in e.VisualChildren)
                Print(child, path, lines);
        }

        /// <summary>Sends a request for one of the app's servers to the server stand-in, and counts the ones pending.</summary>
        private class Forward : IWebRequestCreate
        {
            internal static int Pending;
            private readonly string server;
            internal Forward(string server) { this.server = server.TrimEnd('/'); }
            public WebRequest Create(Uri uri) => new Counted(WebRequest.Create(server + uri.PathAndQuery));

            private class Counted : WebRequest
            {
                private readonly WebRequest inner;
                internal Counted(WebRequest inner) { this.inner = inner; }
                public override string Method { get => inner.Method; set => inner.Method = value; }
                public override string ContentType { get => inner.ContentType; set => inner.ContentType = value; }
                public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state) => Begin(inner.BeginGetRequestStream, callback, state);
                public override Stream EndGetRequestStream(IAsyncResult asyncResult) => inner.EndGetRequestStream(asyncResult);
                public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state) => Begin(inner.BeginGetResponse, callback, state);
                public override WebResponse EndGetResponse(IAsyncResult asyncResult) => inner.EndGetResponse(asyncResult);

                private static IAsyncResult Begin(Func<AsyncCallback, object, IAsyncResult> begin, AsyncCallback callback, object state)
                {
                    Interlocked.Increment(ref Pending);
                    return begin(ar =>
                    {
                        try { callback(ar); }
                        finally { Interlocked.Decrement(ref Pending); }
                    }, state);
                }
            }
        }
    }
}
