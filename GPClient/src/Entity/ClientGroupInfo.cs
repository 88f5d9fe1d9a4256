using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     群组信息
    /// </summary>
    public class ClientGroupInfo
    {
        /// <summary>
        ///     群组编号
        /// </summary>
        public long GroupID { get; set; }

        /// <summary>
        ///     当前用户是否为创建者
        /// </summary>
        public bool Creator { get; set; }

        /// <summary>
        ///     群组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        ///     群组描述
        /// </summary>
        public string GroupDescription { get; set; }

        /// <summary>
        ///     验证问题
        /// </summary>
        public string VerQuestion { get; set; }

        /// <summary>
        ///     激活码
        /// </summary>
        public string ActivationCode { get; set; }

        /// <summary>
        ///     群组类型
        /// </summary>
        public GroupType GroupType { get; set; }

        /// <summary>
        ///     验证方式
        /// </summary>
        public GroupVerType GroupVerType { get; set; }

        /// <summary>
        ///     成员数量
        /// </summary>
        public int GroupMemberCount { get; set; }

        /// <summary>
        ///     最大成员数量
        /// </summary>
        public int MaxGroupMember { get; set; }
    }
}
