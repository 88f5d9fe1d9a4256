namespace GPProtocol.Entity
{
    /// <summary>
    ///     客户端类型
    /// </summary>
    public enum ClientType : byte
    {
        /// <summary>
        ///     Windows 电脑客户端
        /// </summary>
        WindowsPC
    }
}
