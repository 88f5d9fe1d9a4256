namespace GPProtocol.Entity
{
    /// <summary>
    ///     性别
    /// </summary>
    public enum Gender : byte
    {
        /// <summary>
        ///     未知
        /// </summary>
        Unknown,

        /// <summary>
        ///     女
        /// </summary>
        Female,

        /// <summary>
        ///     男
        /// </summary>
        Male,

        /// <summary>
        ///     保密
        /// </summary>
        Secret
    }
}
