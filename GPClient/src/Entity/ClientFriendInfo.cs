using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     好友，备注名已解密
    /// </summary>
    public class ClientFriendInfo : BaseUserInfo
    {
        /// <summary>
        ///     用户编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     备注名
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        ///     好友分组编号
        /// </summary>
        public long FriendGroupID { get; set; }
    }
}
