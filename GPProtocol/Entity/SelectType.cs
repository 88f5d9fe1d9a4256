namespace GPProtocol.Entity
{
    /// <summary>
    ///     查询方式
    /// </summary>
    public enum SelectType : byte
    {
        /// <summary>
        ///     按时间范围查询，包含边界
        /// </summary>
        IncludeTime,

        /// <summary>
        ///     按创建时间查询
        /// </summary>
        ByCreationTime
    }
}
