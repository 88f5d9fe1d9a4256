namespace GPProtocol.Entity
{
    /// <summary>
    ///     客户端的活动状态
    /// </summary>
    public enum ClientActiveState : byte
    {
    }
}
