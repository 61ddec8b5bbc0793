/*
 * Watches the scroll bars found in a list box's visual tree and raises VerticalScroll whenever the
 * vertical bar sits within one unit of its maximum, for example to load more items. Only scroll
 * bars present when the constructor runs are hooked; bars created later are not.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DorviDor.Util
{
    public partial class ListBoxScrollToDoSometing
    {
        public event VerticalScrollDelegate VerticalScroll;

        protected virtual void OnVertical()
        {
            if (VerticalScroll != null)
            {
                VerticalScroll(this, new ScrollEventArgs());
            }
        }

        public delegate void VerticalScrollDelegate(object sender, ScrollEventArgs e);
        public class ScrollEventArgs : System.EventArgs
        {
            public ScrollEventArgs()
            {
            }
        }

        public ListBoxScrollToDoSometing(object listBox)
        {
            // Any bar that is not horizontal is treated as vertical.
            List<ScrollBar> scrollBarList = GetVisualChildCollection<ScrollBar>(listBox);
            foreach (ScrollBar s in scrollBarList)
            {
                if (s.Orientation == Orientation.Horizontal)
                {
                    s.ValueChanged += new RoutedPropertyChangedEventHandler<double>(horizontalScrollBar_ValueChanged);
                }
                else
                {
                    s.ValueChanged += new RoutedPropertyChangedEventHandler<double>(verticalScrollBar_ValueChanged);
                }
            }
        }

        private void horizontalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {}

        private void verticalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            ScrollBar scrollBar = (ScrollBar)sender;
            // With Maximum 500, every change that leaves Value at 499 or above fires the event, so
            // scrolling near the end can raise it several times.
            if (scrollBar.Value >= scrollBar.Maximum - 1)
                OnVertical();
        }

        public static List<T> GetVisualChildCollection<T>(object parent) where T : UIElement
        {
            List<T> visualCollection = new List<T>();
            // The "as" cast turns a non-DependencyObject argument into null before it is passed
            // on.
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }
    }
}
