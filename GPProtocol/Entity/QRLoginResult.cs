namespace GPProtocol.Entity
{
    /// <summary>
    ///     扫描二维码登录的结果，0 表示尚未确认
    /// </summary>
    public enum QRLoginResult : byte
    {
        /// <summary>
        ///     已经确认登录
        /// </summary>
        Success = 1,

        /// <summary>
        ///     同确认登录
        /// </summary>
        Already = Success
    }
}
