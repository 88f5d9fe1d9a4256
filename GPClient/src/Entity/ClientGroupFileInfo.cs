using System;

namespace GPClient.Entity
{
    /// <summary>
    ///     群组文件
    /// </summary>
    public class ClientGroupFileInfo
    {
        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     群组编号
        /// </summary>
        public long GroupID { get; set; }

        /// <summary>
        ///     上传者编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     文件编号
        /// </summary>
        public long FileID { get; set; }

        /// <summary>
        ///     文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     文件长度
        /// </summary>
        public long Length { get; set; }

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
