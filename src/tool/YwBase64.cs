/*
 * Checks strings against padded standard Base64 and decodes Base64 text to UTF-8; checking and
 * decoding are separate calls.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace com.rallarex.working.tool
{
    public class YwBase64
    {
        /// <summary>
        /// Length must be a multiple of four, so "QQ==" matches and "QQ" fails.
        /// </summary>
        private static Regex base64Pattern = new Regex("^([A-Za-z0-9+/]{4})*([A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$");

        public static bool IsBase64(string str)
        {
            return !string.IsNullOrEmpty(str) && base64Pattern.IsMatch(str);
        }

        public static string Base64Decode(string str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }
    }
}
