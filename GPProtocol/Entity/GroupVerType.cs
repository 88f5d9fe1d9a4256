namespace GPProtocol.Entity
{
    /// <summary>
    ///     加入群组的验证方式
    /// </summary>
    public enum GroupVerType : byte
    {
        /// <summary>
        ///     回答验证问题后加入
        /// </summary>
        SuccessWithQuestion,

        /// <summary>
        ///     需要管理员批准
        /// </summary>
        AdministratorApproval,

        /// <summary>
        ///     拒绝加入申请
        /// </summary>
        DenyApplication
    }
}
