/*
 * Base for the app's pages: records whether Init has run and turns error codes from requests or
 * JSON parsing into a message box.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using DorviDor.Util;

namespace DorviDor
{
    /// <summary>
    /// 页面基类
    /// </summary>
    public class BasePage : PhoneApplicationPage
    {
        /// <summary>
        /// 是否已初始化
        /// </summary>
        public bool IsInit { get; private set; }

        /// <summary>
        /// 初始化页面
        /// </summary>
        protected virtual void Init()
        {
            IsInit = true;
        }

        /// <summary>
        /// 提示请求或解析的错误
        /// </summary>
        protected virtual void jsonAnalyzeHelper_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            // Errors can arrive on a web callback thread, so the message box is shown through the
            // page's Dispatcher.
            Dispatcher.BeginInvoke(() => ErrorMessageHelper.Solution4Error(e.ErrorID));
        }
    }
}
