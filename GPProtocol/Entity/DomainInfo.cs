namespace GPProtocol.Entity
{
    /// <summary>
    ///     域的信息
    /// </summary>
    public class DomainInfo
    {
        /// <summary>
        ///     域编号
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        ///     域名称
        /// </summary>
        public string Nmae { get; set; }

        /// <summary>
        ///     域类型
        /// </summary>
        public DomainType Type { get; set; }

        /// <summary>
        ///     验证信息
        /// </summary>
        public string Verification { get; set; }
    }
}
