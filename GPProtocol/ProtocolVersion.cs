namespace GPProtocol
{
    /// <summary>
    ///     协议版本，在请求头中以 ushort 传输
    /// </summary>
    public enum ProtocolVersion : ushort
    {
        /// <summary>
        ///     第一版
        /// </summary>
        Version1 = 1
    }
}
