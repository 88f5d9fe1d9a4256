namespace GPProtocol
{
    /// <summary>
    ///     数据服务器类型
    /// </summary>
    public class DataServerTypeInfo
    {
        /// <summary>
        ///     类型编号
        /// </summary>
        public long TypeID { get; set; }

        /// <summary>
        ///     类型名称
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        ///     是否免验证，否则需要数据服务器的账号和密码
        /// </summary>
        public bool IsFreeVerification { get; set; }

        /// <summary>
        ///     是否公有
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        ///     该类型的数据服务器地址
        /// </summary>
        public ServerAddress[] AddressList { get; set; }
    }
}
