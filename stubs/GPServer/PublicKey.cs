// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：公钥服务器，与用户服务器共用会话。
using System.IO;
using GPProtocol;

namespace GPServer
{
    public partial class User
    {
        /// <summary>
        ///     RSA 公钥（CSP blob）
        /// </summary>
        public byte[] PublicKey { get; set; }
    }

    public partial class Server
    {
        [Command(CommandCode.GetPublicKeyServerInfoArg, Access.Session)]
        private ErrorCode GetPublicKeyServerInfo(Call call)
        {
            call.WriteString(Host);
            call.Writer.Write((ushort)PublicKeyPort);
            return ErrorCode.Success;
        }

        [Command(CommandCode.CREATE_USER_AESKEY_REQUEST, Access.Session, Server = PublicKeyServer)]
        private ErrorCode CreateUserPublicKey(Call call)
        {
            BinaryReader reader = call.Reader;
            byte[] key = reader.ReadBytes(reader.ReadUInt16());
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            if (transaction == null || transaction.User == null) return ErrorCode.InvalidParameters;
            User user = transaction.User;
            byte[] old = user.PublicKey;
            user.PublicKey = key;
            transaction.Undo.Add(() => user.PublicKey = old);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GET_USER_AESKEY_REQUEST, Access.Login, Server = PublicKeyServer)]
        private ErrorCode GetUserPublicKey(Call call)
        {
            User user = TargetUser(call, call.RawReader.ReadInt64());
            if (user == null || user.PublicKey == null) return ErrorCode.USER_ID_NOT_FIND;
            call.RawReply = true;
            call.Writer.Write((ushort)user.PublicKey.Length);
            call.Writer.Write(user.PublicKey);
            return ErrorCode.Success;
        }
    }
}
