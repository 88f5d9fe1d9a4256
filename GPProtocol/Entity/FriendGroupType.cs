namespace GPProtocol.Entity
{
    /// <summary>
    ///     好友分组的类型
    /// </summary>
    public enum FriendGroupType : byte
    {
    }
}
