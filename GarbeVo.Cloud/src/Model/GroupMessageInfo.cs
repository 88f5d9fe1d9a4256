/*
 * Plain data holder for one group message read from the local database, carrying the group, the
 * sending user and nickname, the creation time, the message type name and the decrypted text.
 */
using System;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 本地数据库中的一条群消息
    /// </summary>
    public class GroupMessageInfo
    {
        /// <summary>
        /// 本地数据库中的行号
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 消息类型名，如 "GroupMessage"、"JoinGroup"
        /// </summary>
        public string SysMessageType { get; set; }

        public long GroupID { get; set; }

        public string GroupName { get; set; }

        public long UserID { get; set; }

        public string UserNikeName { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 解密后的消息文本
        /// </summary>
        public string MessageStr { get; set; }
    }
}
