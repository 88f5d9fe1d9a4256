using System;

namespace GPProtocol.Entity
{
    /// <summary>
    ///     加密的文件信息，长度字段为明文长度
    /// </summary>
    public class EncryptedFileInfo
    {
        /// <summary>
        ///     文件编号
        /// </summary>
        public long FileID { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     所在文件夹编号
        /// </summary>
        public long FolderID { get; set; }

        /// <summary>
        ///     文件名长度
        /// </summary>
        public byte EncryptedFileNameLength { get; set; }

        /// <summary>
        ///     加密的文件名
        /// </summary>
        public byte[] EncryptedFileName { get; set; }

        /// <summary>
        ///     数据长度
        /// </summary>
        public ushort EncryptedDataLength { get; set; }

        /// <summary>
        ///     加密的数据
        /// </summary>
        public byte[] EncryptedData { get; set; }
    }
}
