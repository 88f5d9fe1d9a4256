namespace GPProtocol
{
    /// <summary>
    ///     数据服务器类型的状态
    /// </summary>
    public class DataServerStateInfo
    {
        /// <summary>
        ///     数据服务器类型
        /// </summary>
        public DataServerTypeInfo ServerType { get; set; }

        /// <summary>
        ///     往返延迟，单位为毫秒
        /// </summary>
        public long Delay { get; set; }

        /// <summary>
        ///     状态
        /// </summary>
        public DataServerState State { get; set; }
    }
}
