namespace GPProtocol
{
    /// <summary>
    ///     服务器地址
    /// </summary>
    public class ServerAddress
    {
        /// <summary>
        ///     主机名或IP地址
        /// </summary>
        public string HostAddress { get; set; }

        /// <summary>
        ///     端口
        /// </summary>
        public ushort Port { get; set; }
    }
}
