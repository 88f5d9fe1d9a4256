namespace GPProtocol.Entity
{
    /// <summary>
    ///     群组成员类型
    /// </summary>
    public enum GroupMemberType : byte
    {
        /// <summary>
        ///     群主
        /// </summary>
        GroupMaster,

        /// <summary>
        ///     管理员
        /// </summary>
        GroupManager,

        /// <summary>
        ///     普通成员
        /// </summary>
        Member
    }
}
