/*
 * Maps an error code to a Chinese message and shows it in a message box. Codes -201 to -199 cover
 * server, network and decryption failures; 101 to 107 cover login, lookup and rating errors.
 */
using System.Windows;

namespace DorviDor.Util
{
    /// <summary>
    /// 错误提示类
    /// </summary>
    public class ErrorMessageHelper
    {
        /// <summary>
        /// 根据错误号提示用户
        /// </summary>
        public static void Solution4Error(int errorID)
        {
            string message;
            switch (errorID)
            {
                case -201: message = "服务器暂时无法访问，请稍后再试。"; break;
                case -200: message = "网络不可用，请检查网络设置。"; break;
                case -199: message = "解密失败。"; break;
                case 101: message = "账号或密码错误。"; break;
                case 102: message = "登录已失效，请重新登录。"; break;
                case 103: message = "药品不存在。"; break;
                case 104: message = "分类不存在。"; break;
                case 105: message = "评分须为1到5分。"; break;
                case 106: message = "需要通过医师认证才能对药品进行评分。"; break;
                case 107: message = "您已对该药品进行过评分。"; break;
                // An unknown code shows its number; for example, 500 gives 出错了（500）。
                default: message = "出错了（" + errorID + "）。"; break;
            }
            MessageBox.Show(message);
        }
    }
}
