using System;
using System.Collections.Generic;

namespace GPProtocol.Entity
{
    /// <summary>
    ///     通知
    /// </summary>
    public class NotificationInfo
    {
        /// <summary>
        ///     标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     内容
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     接收通知的分组
        /// </summary>
        public List<NotificationGroup> GroupList { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     推送数量
        /// </summary>
        public int PushCount { get; set; }

        /// <summary>
        ///     已读数量
        /// </summary>
        public int ReadCount { get; set; }
    }
}
