/*
 * Static helpers used across the app: a yes/no confirmation dialog, a depth-first visual-tree
 * search by exact type, query-string building and key upsert for request parameter dictionaries,
 * and conversion of non-ASCII characters to HTML numeric references.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;

namespace DorviDor.Util
{
    public class AppUtil
    {
        /// <summary>
        /// 构造一个Text为text，Caption为caption的对话框，用于调整是否执行某项动作。
        /// </summary>

        public static bool boolMessageBox(string caption, string text)
        {
            try
            {
                // True only when the user presses OK. Cancel, or an exception from Show, gives
                // false.
                return MessageBox.Show(text, caption, MessageBoxButton.OKCancel)
                    == MessageBoxResult.OK;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Searches depth-first and returns the first descendant whose runtime type equals
        /// targetType exactly; subclasses do not match. Null means there is no match anywhere below
        /// parent.
        /// </summary>
        public static UIElement FindElementRecursive(FrameworkElement parent, System.Type targetType)
        {
            int childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            UIElement returnElement = null;

            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    object child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType)
                    {
                        return child as UIElement;
                    }
                    else
                    {
                        // A match deep inside an earlier child wins over a direct match in a later
                        // sibling.
                        returnElement = FindElementRecursive(child as FrameworkElement, targetType);
                        if (returnElement != null)
                            return returnElement;
                    }
                }
            }
            return returnElement;
        }

        /// <summary>
        /// 此处是为Http服务提供的Util
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string GetEntryString(Dictionary<string, string> dic)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> param in dic)
            {

                // Only values are URL-encoded; keys are appended as given. For
                // {"key":"x","page":"2"} the result is "key=x&page=2".
                sb.Append(param.Key + "=" + HttpUtility.UrlEncode(param.Value) + "&");
            }

            // The length guard lets an empty dictionary return an empty string.
            if (sb.Length > 0)
                sb.Length -= 1; //去掉最后一个&

            return sb.ToString();
        }

        public static void AddEntryToDictionary(Dictionary<string, string> dic, string key, string value)
        {
            // Insert-or-replace, so setting the same key twice never throws.
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
            }
            else
            {
                dic.Add(key, value);

            }
        }
        public static string Unicode2HTML(string html)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in html)
            {
                // Example: '中' (code 20013) becomes "&#20013;", while ASCII characters such as '<'
                // pass through unchanged.
                if (System.Convert.ToInt32(c) > 127)
                {
                    sb.Append("&#" + System.Convert.ToInt32(c) + ";");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
