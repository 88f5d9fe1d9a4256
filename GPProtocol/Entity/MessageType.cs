namespace GPProtocol.Entity
{
    /// <summary>
    ///     用户消息的类型
    /// </summary>
    public enum MessageType : byte
    {
    }
}
