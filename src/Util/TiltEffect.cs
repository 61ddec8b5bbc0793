/*
 * Registers the attached bool IsTiltEnabled, default false, with a setter but no change callback,
 * so setting it here only stores the value.
 */
using System.Windows;

namespace DorviDor.Util
{
    /// <summary>
    /// 控件按下时的倾斜效果开关（附加属性）
    /// </summary>
    public class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }
    }
}
