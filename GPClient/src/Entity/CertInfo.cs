namespace GPClient.Entity
{
    /// <summary>
    ///     用户证书
    /// </summary>
    public class CertInfo
    {
        /// <summary>
        ///     构造证书
        /// </summary>
        /// <param name="certData">证书数据</param>
        public CertInfo(byte[] certData)
        {
            CertData = certData;
        }

        /// <summary>
        ///     证书版本
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        ///     用户编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     用户邮箱
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        ///     证书数据，含加密的用户密钥
        /// </summary>
        public byte[] CertData { get; set; }

        /// <summary>
        ///     解密证书数据的密钥
        /// </summary>
        public byte[] CertEncryptionKey { get; set; }
    }
}
