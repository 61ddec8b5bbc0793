// Stand-in for the Windows Phone host: the Silverlight core types (System.Windows) that the app
// and its views use, with just enough behaviour for the app's own code to run on the device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public class PropertyMetadata
    {
        internal readonly object DefaultValue;
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
    }

    public class DependencyProperty
    {
        internal readonly object DefaultValue;
        private DependencyProperty(PropertyMetadata metadata) { DefaultValue = metadata?.DefaultValue; }
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) => new DependencyProperty(typeMetadata);
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) => new DependencyProperty(defaultMetadata);
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out object v) ? v : dp.DefaultValue;
        /// <summary>
        /// Stores the value without calling any change callback, unlike Silverlight, where
        /// PropertyMetadata can carry one.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value) { values[dp] = value; }
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event Input.KeyEventHandler KeyDown;
        public event EventHandler<Input.ManipulationStartedEventArgs> ManipulationStarted;
        internal virtual IEnumerable<UIElement> VisualChildren => Array.Empty<UIElement>();
        internal void RaiseKeyDown(Input.Key key) => KeyDown?.Invoke(this, new Input.KeyEventArgs(key));
        internal void RaiseManipulationStarted() => ManipulationStarted?.Invoke(this, new Input.ManipulationStartedEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>The names registered by the XAML this element was loaded from.</summary>
        internal Dictionary<string, object> NameScope;
        public string Name { get; set; }
        public event RoutedEventHandler Loaded;
        /// <summary>
        /// Looks only in this element's own scope and gives null otherwise, while Silverlight
        /// searches the name scope the element belongs to.
        /// </summary>
        public object FindName(string name) => NameScope != null && NameScope.TryGetValue(name, out object o) ? o : null;
        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            foreach (UIElement child in VisualChildren)
                (child as FrameworkElement)?.RaiseLoaded();
        }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public Application() { Current = this; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        /// <summary>Builds the element tree of a view embedded as "/Assembly;component/path".</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + 11);
            using Stream stream = component.GetType().Assembly.GetManifestResourceStream(path);
            Markup.XamlLoader.Load(component, stream);
        }

        /// <summary>Ends the app: raises Closing, then the program ends.</summary>
        public void Terminate()
        {
            foreach (object o in ApplicationLifetimeObjects)
                (o as Microsoft.Phone.Shell.PhoneApplicationService)?.RaiseClosing();
            Console.WriteLine("[程序已退出]");
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>Prints the box and reads the answer (OK or Cancel) as the next input line.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[对话框] " + caption + (caption == "" ? "" : ": ") + messageBoxText.Replace("\r", "\n") +
                (button == MessageBoxButton.OK ? "  (OK)" : "  (OK/Cancel)"));
            string answer = Console.ReadLine();
            Console.WriteLine("> " + answer);
            // Any answer but OK, including the end of input, counts as Cancel.
            return answer != null && answer.Trim().Equals("OK", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        internal readonly Collections.Concurrent.BlockingCollection<Action> Queue = new Collections.Concurrent.BlockingCollection<Action>();
        /// <summary>Posts work to the device's UI thread.</summary>
        public void BeginInvoke(Action a) => Queue.Add(a);
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => ((UIElement)reference).VisualChildren.Count();
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren.ElementAt(childIndex);
    }
}

// Namespaces that the app's files only name in a using directive.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace System.Windows.Documents { public class Run { } }

namespace System.Windows.Markup
{
    /// <summary>The property that a XAML element's children go into.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only these three keys exist here, while Silverlight's Key has a value for each key.
    /// </summary>
    public enum Key { None, Enter, Back }
    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
    }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public class ManipulationStartedEventArgs : RoutedEventArgs { }
    public static class FocusManager
    {
        internal static object Focused;
        public static object GetFocusedElement() => Focused;
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}

namespace System.Net
{
    /// <summary>Silverlight's HttpUtility; hands on to WebUtility.</summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url) => WebUtility.UrlEncode(url);
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings, kept in a file of the app's isolated storage.</summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings settings;
        public static IsolatedStorageSettings ApplicationSettings => settings ??= Load();

        private static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings s = new IsolatedStorageSettings();
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
                using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                    foreach (var pair in Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(reader.ReadToEnd()))
                        s[pair.Key] = pair.Value;
            return s;
        }

        public void Save()
        {
            Dictionary<string, string> text = new Dictionary<string, string>();
            // Each value is kept as its ToString text and loads back as a string. After a restart,
            // a stored number or bool therefore comes back as a string, unlike the phone, which
            // keeps each value's type.
            foreach (var pair in this)
                text[pair.Key] = pair.Value?.ToString();
            using StreamWriter writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileName, FileMode.Create));
            writer.Write(Text.Json.JsonSerializer.Serialize(text));
        }
    }
}
