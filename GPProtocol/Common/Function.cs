using System;
using System.Text;

namespace GPCommon
{
    /// <summary>
    ///     协议中用到的长度和时间换算
    /// </summary>
    public static class Function
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        ///     明文长度对应的 AES 密文长度，向上取整到 16 的倍数
        /// </summary>
        public static int GetAesDataLength(int length)
        {
            return (length & 0xf) == 0 ? length : ((length >> 4) + 1) * 16;
        }

        /// <summary>
        ///     明文长度对应的 AES 密文长度，向上取整到 16 的倍数
        /// </summary>
        public static ushort GetAesDataLength(ushort length)
        {
            return (ushort)GetAesDataLength((int)length);
        }

        /// <summary>
        ///     明文长度对应的 2048 位 RSA 密文长度，每 245 字节明文为 256 字节密文
        /// </summary>
        public static int GetRsaDataLength(ushort length)
        {
            return (length + 244) / 245 * 256;
        }

        /// <summary>
        ///     字节数组转为大写十六进制字符串
        /// </summary>
        public static string BytesToHex(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length * 2);
            foreach (byte b in data) builder.Append(b.ToString("X2"));
            return builder.ToString();
        }

        /// <summary>
        ///     Unix 时间（秒）转为本地时间
        /// </summary>
        public static DateTime UtcToLocalDateTime(uint time)
        {
            return UnixEpoch.AddSeconds(time).ToLocalTime();
        }

        /// <summary>
        ///     本地时间转为 Unix 时间（秒），1970 年以前为 0
        /// </summary>
        public static uint LocalToUtcDateTime(DateTime time)
        {
            double seconds = (time.ToUniversalTime() - UnixEpoch).TotalSeconds;
            return seconds <= 0 ? 0 : (uint)seconds;
        }
    }
}
