using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DorviDor.Util
{
    /// <summary>
    /// 安全类
    /// </summary>
    public class Security
    {
        /// <summary>
        /// 密钥
        /// </summary>
        private string key;

        /// <summary>
        /// 实例化加密对象
        /// </summary>
        /// <param name="key">密钥</param>
        public Security(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="value">要加密的值</param>
        public string Encrypt(string value)
        {
            string text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            int startIndex = 0;
            int index = 0;
            int count1 = text.Length / key.Length;
            int count2 = text.Length % key.Length;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < count1; i++)
            {
                stringBuilder.Append(text.Substring(startIndex, index));
                stringBuilder.Append(key.Substring(index, 1));
                stringBuilder.Append(text.Substring(startIndex + index, key.Length - index));
                startIndex = key.Length * (i + 1);
                index = (i + 1) % key.Length;
            }

            if (count2 != 0)
            {
                if (index > count2)
                    index = count2;
                stringBuilder.Append(text.Substring(startIndex, index));
                stringBuilder.Append(key.Substring(index, 1));
                stringBuilder.Append(text.Substring(startIndex + index, count2 - index));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cipher">要解密的值</param>
        public string Decrypt(string cipher)
        {
            int count1 = key.Length + 1;
            int startIndex = 0;
            int index = 0;
            int count2 = cipher.Length / count1;
            int count3 = cipher.Length % count1;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < count2; i++)
            {
                stringBuilder.Append(cipher.Substring(startIndex, index));
                stringBuilder.Append(cipher.Substring(startIndex + index + 1, count1 - index - 1));
                startIndex = count1 * (i + 1);
                index = (i + 1) % key.Length;
            }

            if (count3 != 0)
            {
                if (index >= count3)
                    index = count3 - 1;
                stringBuilder.Append(cipher.Substring(startIndex, index));
                stringBuilder.Append(cipher.Substring(startIndex + index + 1, count3 - index - 1));
            }
            byte[] bytes = Convert.FromBase64String(stringBuilder.ToString());
            string text = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return text;
        }
    }
}
