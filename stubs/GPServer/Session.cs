// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：会话和用户，只在内存中。
using GPCommon;
using GPProtocol.Entity;

namespace GPServer
{
    /// <summary>
    ///     会话，各服务器共用。各业务的字段在其 partial 文件中
    /// </summary>
    public partial class Session
    {
        internal Session(byte[] id)
        {
            ID = id;
        }

        public byte[] ID { get; private set; }

        /// <summary>
        ///     会话密钥，尚无时为 null（数据原样传输）
        /// </summary>
        public AesCodec Key { get; set; }

        /// <summary>
        ///     会话所属的账号：登录会话创建时即定下，Logged 表示已登录
        /// </summary>
        public User User { get; set; }

        public bool Logged { get; set; }

        /// <summary>
        ///     被同一账号的强制登录挤下线
        /// </summary>
        public bool Kicked { get; set; }
    }

    /// <summary>
    ///     用户。各业务的字段在其 partial 文件中
    /// </summary>
    public partial class User
    {
        public long ID { get; set; }

        /// <summary>
        ///     账号（邮箱）
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        ///     密码 MD5（大写十六进制）
        /// </summary>
        public string PasswordMD5 { get; set; }

        public string Hint { get; set; }

        /// <summary>
        ///     注册事务提交后才能登录
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        ///     以密码加密的数据密钥及其明文长度
        /// </summary>
        public byte EncryptedKeyLength { get; set; }

        public byte[] EncryptedKey { get; set; }

        /// <summary>
        ///     以数据密钥加密的 RSA 私钥及其明文长度
        /// </summary>
        public ushort PrivateKeyLength { get; set; }

        public byte[] PrivateKey { get; set; }

        public long DomainID { get; set; }

        public bool CanSendNotification { get; set; }

        public BaseUserInfo Info { get; set; }
    }
}
