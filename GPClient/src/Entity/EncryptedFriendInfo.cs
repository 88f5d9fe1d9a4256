using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     加密的好友信息
    /// </summary>
    internal class EncryptedFriendInfo : BaseUserInfo
    {
        /// <summary>
        ///     构造 EncryptedFriendInfo 对象
        /// </summary>
        public EncryptedFriendInfo()
        {
            // Every inherited profile field gets a non-null default, so strings start empty rather
            // than null and gender starts as unknown; only the user ID, group ID and encrypted
            // remark are left to be filled in.
            Nickname = "";
            Description = "";
            Gender = Gender.Unknown;
            Age = 0;
            EMail = "";
        }


        /// <summary>
        ///     用户编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     备注名长度
        /// </summary>
        public byte EncryptedRemarkLength { get; set; }

        /// <summary>
        ///     备注名
        /// </summary>
        public byte[] EncryptedRemark { get; set; }

        /// <summary>
        ///     好友分组编号
        /// </summary>
        public long FriendGroupID { get; set; }
    }
}
