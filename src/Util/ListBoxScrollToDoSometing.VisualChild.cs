/*
 * Walks the visual tree depth-first from parent, adding each descendant of type T to the given
 * list, parents before their children; parent itself isn't checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DorviDor.Util
{
    public partial class ListBoxScrollToDoSometing
    {
        /// <summary>
        /// 递归查找可视树中类型为T的子元素
        /// </summary>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : UIElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    visualCollection.Add(child as T);
                // Recurses into matches too, so nested T elements are found.
                GetVisualChildCollection(child, visualCollection);
            }
        }
    }
}
