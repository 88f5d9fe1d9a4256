using System;

namespace GPProtocol.Entity
{
    /// <summary>
    ///     加密的文件夹信息，长度字段为明文长度
    /// </summary>
    public class EncryptedFolderInfo
    {
        /// <summary>
        ///     文件夹编号
        /// </summary>
        public long FolderID { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     上级文件夹编号
        /// </summary>
        public long ParentFolderID { get; set; }

        /// <summary>
        ///     文件夹名长度
        /// </summary>
        public byte EncryptedFolderNameLength { get; set; }

        /// <summary>
        ///     加密的文件夹名
        /// </summary>
        public byte[] EncryptedFolderName { get; set; }
    }
}
