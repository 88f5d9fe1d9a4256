using System;
using GPProtocol;

namespace GPClient.Entity
{
    /// <summary>
    ///     用户在数据服务器上的账号
    /// </summary>
    public class ClientServerInfo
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
        ///     数据服务器类型
        /// </summary>
        public DataServerTypeInfo ServerType { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        ///     密码
        /// </summary>
        public string Password { get; set; }
    }
}
