namespace GPClient.Message
{
    /// <summary>
    ///     被移出群组的消息，只有群组和用户
    /// </summary>
    public class ExpelledGroup : BaseGroupUserMessage
    {
    }
}
