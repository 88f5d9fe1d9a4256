namespace GPClient.Entity
{
    /// <summary>
    ///     群组密钥，以用户的 RSA 公钥加密，长度字段为明文长度
    /// </summary>
    public class ClientGroupKey
    {
        /// <summary>
        ///     加密的群组 AES 密钥
        /// </summary>
        public byte[] EncryptedKey { get; set; }

        /// <summary>
        ///     群组 AES 密钥长度
        /// </summary>
        public ushort EncryptedKeyLength { get; set; }

        /// <summary>
        ///     加密的群组 RSA 私钥
        /// </summary>
        public byte[] EncryptedPrivateKey { get; set; }

        /// <summary>
        ///     群组 RSA 私钥长度
        /// </summary>
        public ushort EncryptedPrivateKeyLength { get; set; }
    }
}
