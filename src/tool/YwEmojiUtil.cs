/*
 * Removes characters outside the Basic Multilingual Plane from a string, and returns the input
 * unchanged if anything throws.
 */
using System;

namespace com.rallarex.working.tool
{
    /// <summary>
    /// 过滤文字中的emoji
    /// </summary>
    public static class YWemojiUtil
    {
        /// <summary>
        /// 过滤emoji
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <returns>过滤后字符串</returns>
        public static string filterEmoji(string str)
        {
            string tempStr = str;
            try
            {
                foreach (char ch in str)
                {
                    // A lone surrogate half cannot be encoded as UTF-32, so the encoder emits the
                    // replacement character U+FFFD, whose little-endian bytes start 253, 255. Both
                    // halves of a pair therefore match, and Replace removes every copy of each.
                    // Null input throws in foreach and comes back as null.
                    byte[] bytes = System.Text.Encoding.UTF32.GetBytes(ch.ToString());
                    if (bytes[0].ToString() == "253" && bytes[1].ToString() == "255")
                    {
                        str = str.Replace(ch.ToString(), "");
                    }
                }
            }
            catch (Exception)
            {
                str = tempStr;
            }
            return str;
        }
    }
}
