using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     用户资料
    /// </summary>
    public class ClientUserInfo : BaseUserInfo
    {
    }
}
