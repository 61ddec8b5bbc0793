/*
 * Base for tappable list rows: ShowName is shown, and uri is the page the shared handler opens on
 * the root frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 列表项基类
    /// </summary>
    public class BaseItem
    {
        /// <summary>
        /// 显示名
        /// </summary>
        public string ShowName { get; set; }
        /// <summary>
        /// 点击后打开的页面
        /// </summary>
        public string uri;

        /// <summary>
        /// 打开选中项的页面并清除选中
        /// </summary>
        public static void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            BaseItem item = listBox.SelectedItem as BaseItem;
            if (item == null)
                return;
            // Clearing the selection lets the same row be tapped again. It raises SelectionChanged
            // once more with no selected item, and the null check above ends that call.
            listBox.SelectedIndex = -1;
            (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri(item.uri, UriKind.Relative));
        }
    }
}
