namespace GPClient.Entity
{
    /// <summary>
    ///     服务器上的文件，数据按随机分片存放在多个数据服务器上
    /// </summary>
    public class ClientFileInfo : DirectoryItem
    {
        public override string TypeName
        {
            get { return "文件"; }
        }

        /// <summary>
        ///     文件长度
        /// </summary>
        public override long Length { get; set; }

        /// <summary>
        ///     分片的随机因子
        /// </summary>
        public int Seed { get; set; }

        /// <summary>
        ///     文件密钥
        /// </summary>
        public string EncryptionKey { get; set; }

        /// <summary>
        ///     存放各分片的数据服务器和句柄
        /// </summary>
        public ClientFileServerInfo[] ServerInfoList { get; set; }
    }
}
