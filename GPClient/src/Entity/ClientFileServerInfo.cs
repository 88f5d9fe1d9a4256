/*
 * Pairs one data server's details with the handle a file piece has on that server. The details are
 * copied field by field from a ClientServerInfo, and ClientFolderInfo builds one of these for each
 * server entry it finds when it decrypts file data.
 */
namespace GPClient.Entity
{
    /// <summary>
    ///     文件分片所在的数据服务器和它在该服务器上的句柄
    /// </summary>
    public class ClientFileServerInfo : ClientServerInfo
    {
        /// <summary>
        ///     复制数据服务器的信息
        /// </summary>
        public ClientFileServerInfo(ClientServerInfo server, long handle)
        {
            ServerID = server.ServerID;
            NewServerID = server.NewServerID;
            ServerType = server.ServerType;
            CreationTime = server.CreationTime;
            Account = server.Account;
            Password = server.Password;
            Handle = handle;
        }

        /// <summary>
        ///     文件句柄
        /// </summary>
        public long Handle { get; private set; }
    }
}
