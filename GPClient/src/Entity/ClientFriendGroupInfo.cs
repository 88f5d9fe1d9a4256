using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     好友分组，长度字段为明文长度
    /// </summary>
    public class ClientFriendGroupInfo
    {
        /// <summary>
        ///     分组编号
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        ///     分组类型
        /// </summary>
        public FriendGroupType GroupType { get; set; }

        /// <summary>
        ///     分组名长度
        /// </summary>
        public byte EncryptedGroupNameLength { get; set; }

        /// <summary>
        ///     加密的分组名
        /// </summary>
        public byte[] EncryptedGroupName { get; set; }
    }
}
