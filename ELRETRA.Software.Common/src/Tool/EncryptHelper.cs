/*
 * Decodes Base64 text to bytes and reads them as UTF-8; text that is not valid Base64 makes
 * Convert throw FormatException.
 */
using System;
using System.Text;

namespace ELRETRA.Software.Common.Tool
{
    /// <summary>
    /// Base64编码
    /// </summary>
    public class EncryptHelper
    {
        public static string DecodeBase64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
