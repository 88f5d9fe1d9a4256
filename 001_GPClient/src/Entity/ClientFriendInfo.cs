namespace GPClient.Entity
{
    /// <summary>
    ///     好友
    /// </summary>
    public class ClientFriendInfo
    {
    }
}
