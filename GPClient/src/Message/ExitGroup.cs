namespace GPClient.Message
{
    /// <summary>
    ///     退出群组的消息，只有群组和用户
    /// </summary>
    public class ExitGroup : BaseGroupUserMessage
    {
    }
}
