namespace GPProtocol
{
    /// <summary>
    ///     数据服务器的状态，在应答中以 byte 传输
    /// </summary>
    public enum DataServerState : byte
    {
        /// <summary>
        ///     未知
        /// </summary>
        Unknown,

        /// <summary>
        ///     正常运行
        /// </summary>
        Normal
    }
}
