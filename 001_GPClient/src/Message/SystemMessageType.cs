namespace GPClient.Message
{
    /// <summary>
    ///     系统消息的类型，在消息中以 byte 传输
    /// </summary>
    public enum SystemMessageType : byte
    {
        /// <summary>
        ///     群组聊天消息
        /// </summary>
        GroupMessage = 1,
        GroupMessageType = GroupMessage,

        /// <summary>
        ///     申请加入群组
        /// </summary>
        JoinGroup,

        /// <summary>
        ///     允许加入群组
        /// </summary>
        AllowJoin,

        /// <summary>
        ///     拒绝加入群组
        /// </summary>
        RefusedJoin,

        /// <summary>
        ///     被移出群组
        /// </summary>
        ExpelledGroup,

        /// <summary>
        ///     退出群组
        /// </summary>
        ExitGroup
    }
}
