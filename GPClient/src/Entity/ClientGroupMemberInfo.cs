using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     群组成员
    /// </summary>
    public class ClientGroupMemberInfo
    {
        /// <summary>
        ///     用户编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     成员类型
        /// </summary>
        public GroupMemberType MemberType { get; set; }

        /// <summary>
        ///     群名片
        /// </summary>
        public string GroupNikeName { get; set; }
    }
}
