using System;

namespace GPProtocol.Entity
{
    /// <summary>
    ///     加密的数据服务器账号信息，长度字段为明文长度
    /// </summary>
    public class EncryptedServerInfo
    {
        /// <summary>
        ///     数据服务器编号
        /// </summary>
        public long ServerID { get; set; }

        /// <summary>
        ///     迁移目标的数据服务器编号
        /// </summary>
        public long NewServerID { get; set; }

        /// <summary>
        ///     数据服务器类型编号
        /// </summary>
        public long ServerTypeID { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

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
