/*
 * Wraps a data server entry with a measured delay and a state for a selection list, copying the
 * base fields from an existing ClientServerInfo instead of holding on to that object.
 */
using GPClient.Entity;
using GPProtocol;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 带延迟和状态的数据服务器，供选择列表显示
    /// </summary>
    public class BindClientServerInfo : ClientServerInfo
    {
        public BindClientServerInfo(ClientServerInfo info, long delay, DataServerState state)
        {
            ServerID = info.ServerID;
            NewServerID = info.NewServerID;
            ServerType = info.ServerType;
            CreationTime = info.CreationTime;
            Account = info.Account;
            Password = info.Password;
            // Delay and State are fixed here, because the private setters allow no other change
            // from outside.
            Delay = delay;
            State = state;
        }

        /// <summary>
        /// 往返延迟，单位为毫秒
        /// </summary>
        public long Delay { get; private set; }

        public DataServerState State { get; private set; }
    }
}
