/*
 * Reversible text scrambling with a string key. Encrypt Base64-encodes the UTF-8 text, cuts it
 * into blocks of key-length characters, and inserts one key character into each block. Decrypt
 * removes those characters at the same positions and decodes the Base64. For block i the inserted
 * character is key[i % k], placed at offset i % k, where k is the key length. A final partial
 * block of r characters gets its character at offset min(i % k, r). A zero-length key makes both
 * methods divide by zero.
 */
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
            // Worked example with key "xyz" and text "ABCDEFGH": two full blocks and a remainder
            // of 2. This gives "xABC", "DyEF" and then "GHz", so the output is "xABCDyEFGHz".
            int blockCount = text.Length / key.Length;
            int remainder = text.Length % key.Length;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < blockCount; i++)
            {
                stringBuilder.Append(text.Substring(startIndex, index));
                stringBuilder.Append(key.Substring(index, 1));
                stringBuilder.Append(text.Substring(startIndex + index, key.Length - index));
                // startIndex advances one block, and index rotates 0, 1, ... k-1 and back to 0.
                startIndex = key.Length * (i + 1);
                index = (i + 1) % key.Length;
            }

            if (remainder != 0)
            {
                // The insertion offset cannot pass the tail's end, so a short tail gets its
                // character appended last.
                if (index > remainder)
                    index = remainder;
                stringBuilder.Append(text.Substring(startIndex, index));
                stringBuilder.Append(key.Substring(index, 1));
                stringBuilder.Append(text.Substring(startIndex + index, remainder - index));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cipher">要解密的值</param>
        public string Decrypt(string cipher)
        {
            // Each full cipher block is one character longer than a plain block because of the
            // inserted key character.
            int blockLength = key.Length + 1;
            int startIndex = 0;
            int index = 0;
            int blockCount = cipher.Length / blockLength;
            int remainder = cipher.Length % blockLength;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < blockCount; i++)
            {
                stringBuilder.Append(cipher.Substring(startIndex, index));
                // Skips the single inserted character at startIndex + index. For "xABCDyEFGHz"
                // with k = 3, block 0 yields "ABC" and block 1 yields "D" + "EF".
                stringBuilder.Append(cipher.Substring(startIndex + index + 1, blockLength - index - 1));
                startIndex = blockLength * (i + 1);
                index = (i + 1) % key.Length;
            }

            if (remainder != 0)
            {
                // Mirrors the clamp in Encrypt. A tail of r+1 cipher characters holds its key
                // character at offset min(index, r). In the example the tail "GHz" yields "GH".
                if (index >= remainder)
                    index = remainder - 1;
                stringBuilder.Append(cipher.Substring(startIndex, index));
                stringBuilder.Append(cipher.Substring(startIndex + index + 1, remainder - index - 1));
            }
            byte[] bytes = Convert.FromBase64String(stringBuilder.ToString());
            string text = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return text;
        }
    }
}
