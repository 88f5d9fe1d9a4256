using System.Security.Cryptography;
using System.Text;

namespace GPCommon
{
    /// <summary>
    ///     MD5 摘要和十六进制字符串
    /// </summary>
    public static class MD5Convert
    {
        /// <summary>
        ///     字符串 UTF8 字节的 MD5 十六进制字符串
        /// </summary>
        /// <param name="text">字符串</param>
        /// <param name="upperCase">是否大写</param>
        public static string MD5String(string text, bool upperCase)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ArrayToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), upperCase);
            }
        }

        /// <summary>
        ///     字节数组转为十六进制字符串
        /// </summary>
        /// <param name="data">字节数组</param>
        /// <param name="upperCase">是否大写</param>
        public static string ArrayToHexString(byte[] data, bool upperCase)
        {
            string hex = Function.BytesToHex(data);
            return upperCase ? hex : hex.ToLowerInvariant();
        }
    }
}
