using System.Collections.Generic;

namespace GPProtocol.Entity
{
    /// <summary>
    ///     通知分组
    /// </summary>
    public class NotificationGroup
    {
        /// <summary>
        ///     构造 NotificationGroup 对象，RangeList 为空列表
        /// </summary>
        public NotificationGroup()
        {
            RangeList = new List<Range>();
        }

        /// <summary>
        ///     分组编号
        /// </summary>
        public long GroupID { get; set; }

        /// <summary>
        ///     分组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        ///     分组包含的用户编号范围
        /// </summary>
        public List<Range> RangeList { get; set; }
    }
}
