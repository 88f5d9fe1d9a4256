namespace GPProtocol.Entity
{
    /// <summary>
    ///     域在数据服务器上的空间
    /// </summary>
    public class DomainSpaceInfo
    {
        /// <summary>
        ///     总空间
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        ///     已用空间
        /// </summary>
        public long Used { get; set; }
    }
}
