// Stand-in for the Windows Phone host: the Silverlight controls (System.Windows.Controls) that
// the app's views hold, with just enough behaviour for the app's own code to run on the device.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        private ControlTemplate template;
        /// <summary>The tree the template built for this control.</summary>
        internal UIElement TemplateRoot;
        public ControlTemplate Template
        {
            get => template;
            // Builds the template's tree at once and needs a non-null value; Silverlight accepts a
            // null Template and applies templates later, during layout.
            set { template = value; TemplateRoot = value.LoadContent(this); }
        }
        /// <summary>
        /// Always succeeds in this stub; Silverlight's Focus returns false when the control can't
        /// take focus.
        /// </summary>
        public bool Focus() { FocusManager.Focused = this; return true; }
        internal override IEnumerable<UIElement> VisualChildren => TemplateRoot == null ? base.VisualChildren : new[] { TemplateRoot };
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content { get; set; }
        internal override IEnumerable<UIElement> VisualChildren => Content is UIElement e ? new[] { e } : base.VisualChildren;
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content { get; set; }
        internal override IEnumerable<UIElement> VisualChildren => Content == null ? base.VisualChildren : new[] { Content };
    }

    public class Page : UserControl
    {
        public Navigation.NavigationContext NavigationContext { get; internal set; }
        public Navigation.NavigationService NavigationService { get; internal set; }
        protected virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        internal void NavigatedTo(Navigation.NavigationEventArgs e) => OnNavigatedTo(e);
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public class StackPanel : Panel { }
    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    }
    /// <summary>
    /// Height is a string here; Silverlight's RowDefinition.Height is a GridLength.
    /// </summary>
    public class RowDefinition { public string Height { get; set; } }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = "";
        public event TextChangedEventHandler TextChanged;
        /// <summary>As on the phone, each edit raises TextChanged twice.</summary>
        public string Text
        {
            get => text;
            set
            {
                if (text == value) return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        internal override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                Microsoft.Phone.Controls.PhoneApplicationFrame.Root.Navigate(NavigateUri);
        }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        internal readonly ScrollBar Vertical = new ScrollBar { Orientation = Orientation.Vertical };
        internal readonly ScrollBar Horizontal = new ScrollBar { Orientation = Orientation.Horizontal };
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// Stores the offset as given; Silverlight clamps it to the scrollable range.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(new UIElement[] { Vertical, Horizontal });
    }

    /// <summary>Where an ItemsControl's template puts the items.</summary>
    public class ItemsPresenter : FrameworkElement
    {
        internal ItemsControl Owner;
        internal override IEnumerable<UIElement> VisualChildren => Owner.Containers;
    }

    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        internal List<UIElement> Containers = new List<UIElement>();
        internal List<object> Items => itemsSource == null ? new List<object>() : itemsSource.Cast<object>().ToList();
        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; Refresh(null, null); }
        }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= Refresh;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged now) now.CollectionChanged += Refresh;
                Refresh(null, null);
            }
        }

        private void Refresh(object sender, NotifyCollectionChangedEventArgs e)
        {
            Containers = Items.Select(item => ItemTemplate != null ? ItemTemplate.LoadContent(item) : new TextBlock { Text = item.ToString() }).ToList();
        }

        internal override IEnumerable<UIElement> VisualChildren => TemplateRoot == null ? Containers : base.VisualChildren;
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Like the phone's, a ListBox holds a ScrollViewer with its two scroll bars.</summary>
        public ListBox() { TemplateRoot = new ScrollViewer { Content = new ItemsPresenter { Owner = this } }; }

        /// <summary>
        /// Read-only here, whereas Silverlight's SelectedItem can also be set.
        /// </summary>
        public object SelectedItem => selectedIndex >= 0 ? Items.ElementAtOrDefault(selectedIndex) : null;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                object removed = SelectedItem;
                selectedIndex = value;
                object added = SelectedItem;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, added == null ? new object[0] : new[] { added }));
            }
        }
    }

    /// <summary>A template: its XAML, made into elements for each item or control.</summary>
    public class FrameworkTemplate
    {
        internal XElement Root;
        internal Markup.XamlLoader Loader;
        internal UIElement LoadContent(object data) => (UIElement)Loader.Create(Root, data, new Dictionary<string, object>());
    }
    public class DataTemplate : FrameworkTemplate { }
    public class ControlTemplate : FrameworkTemplate { }
}

namespace System.Windows.Controls.Primitives
{
    public class RangeBase : Control
    {
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            // There is no Minimum and no coercion here; Silverlight's RangeBase keeps Value
            // between Minimum and Maximum.
            set
            {
                double old = Value;
                SetValue(ValueProperty, value);
                if (old != value)
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, value));
            }
        }
    }

    public class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
    }
}
