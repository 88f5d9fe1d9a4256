namespace GPProtocol.Entity
{
    /// <summary>
    ///     用户的基本资料
    /// </summary>
    public class BaseUserInfo
    {
        /// <summary>
        ///     昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        ///     个人说明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     性别
        /// </summary>
        public Gender Gender { get; set; }

        /// <summary>
        ///     年龄
        /// </summary>
        public byte Age { get; set; }

        /// <summary>
        ///     电子邮箱
        /// </summary>
        public string EMail { get; set; }
    }
}
