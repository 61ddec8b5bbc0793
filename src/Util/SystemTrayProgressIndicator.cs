/*
 * Shows an indeterminate progress indicator in the phone's system tray with a left-padded "加载中"
 * label. IsVisible dims the tray while loading and restores the opacity captured at construction
 * when hidden.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using System.Text;

namespace DorviDor.Util
{
    public class SystemTrayProgressIndicator
    {
        private ProgressIndicator progressIndicator;
        private double opacity;
        public SystemTrayProgressIndicator()
        {
            opacity = SystemTray.Opacity;
            progressIndicator = new ProgressIndicator();
            // Each new instance replaces the tray's current ProgressIndicator.
            SystemTray.ProgressIndicator = progressIndicator;
            progressIndicator.Text = GetText("加载中");
            progressIndicator.IsIndeterminate = true;
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        public void IsVisible(bool isVisible)
        {
            // Hiding restores the opacity read in the constructor, not whatever value was set
            // later.
            SystemTray.Opacity = isVisible ? 0.2 : opacity;
            SystemTray.IsVisible = isVisible;
            progressIndicator.IsVisible = isVisible;
        }

        private string GetText(string text)
        {
            // Starts from 40 spaces and removes 2 per character, but only 1 at index 2. For three
            // characters this leaves 40-2-2-1 = 35 spaces. Text longer than 20 characters would
            // drive the length below zero and throw.
            StringBuilder stringBuilder = new StringBuilder("                                        ");
            for (int i = 0; i < text.Length; i++)
            {
                stringBuilder.Length -= i != 2 ? 2 : 1;
            }
            stringBuilder.Append(text);
            return stringBuilder.ToString();
        }
    }
}
