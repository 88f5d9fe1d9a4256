// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户之间传送文件。
// 发送方提出，接收方接受或拒绝；发送方的数据由替身存下，交给接收方。
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     一次文件传送
    /// </summary>
    public sealed class FileTransfer
    {
        public long ID { get; set; }

        public User Sender { get; set; }

        public User Receiver { get; set; }

        /// <summary>
        ///     接收方已接受
        /// </summary>
        public bool Accepted { get; set; }

        /// <summary>
        ///     已被拒绝或取消
        /// </summary>
        public bool Closed { get; set; }

        /// <summary>
        ///     发送方送来的数据，尚未送来时为 null
        /// </summary>
        public byte[] Data { get; set; }
    }

    public partial class Server
    {
        private readonly Dictionary<long, FileTransfer> m_FileTransfers = new Dictionary<long, FileTransfer>();

        /// <summary>
        ///     读取请求中的对方用户 ID 和文件 ID，找出会话用户作为发送方（sending）或接收方的传送
        /// </summary>
        private ErrorCode FindFileTransfer(Call call, bool sending, out FileTransfer transfer)
        {
            long userID = call.Reader.ReadInt64();
            if (!m_FileTransfers.TryGetValue(call.Reader.ReadInt64(), out transfer)) return ErrorCode.文件不存在;
            User user = sending ? transfer.Sender : transfer.Receiver;
            User other = sending ? transfer.Receiver : transfer.Sender;
            if (user != call.Session.User || other.ID != userID) return ErrorCode.文件不存在;
            return transfer.Closed ? ErrorCode.文件任务被取消 : ErrorCode.Success;
        }

        /// <summary>
        ///     结束传送，并唤醒等待其数据的接收方
        /// </summary>
        private ErrorCode CloseFileTransfer(Call call, bool sending)
        {
            FileTransfer transfer;
            ErrorCode code = FindFileTransfer(call, sending, out transfer);
            if (code != ErrorCode.Success) return code;
            transfer.Closed = true;
            Monitor.PulseAll(m_Lock);
            return ErrorCode.Success;
        }

        [Command(CommandCode.SendFileArg, Access.Login)]
        private ErrorCode SendFile(Call call)
        {
            // 加密的文件信息只给对方看，替身没有转交的途径，不保存
            User receiver = OtherUser(call, call.Reader.ReadInt64());
            if (receiver == null) return ErrorCode.USER_ID_NOT_FIND;
            FileTransfer transfer = new FileTransfer { ID = NextID(), Sender = call.Session.User, Receiver = receiver };
            m_FileTransfers.Add(transfer.ID, transfer);
            call.Writer.Write(transfer.ID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ReceiveFileArg, Access.Login)]
        private ErrorCode ReceiveFile(Call call)
        {
            FileTransfer transfer;
            ErrorCode code = FindFileTransfer(call, false, out transfer);
            if (code == ErrorCode.Success) transfer.Accepted = true;
            return code;
        }

        [Command(CommandCode.RejectFileArg, Access.Login)]
        private ErrorCode RejectFile(Call call)
        {
            return CloseFileTransfer(call, false);
        }

        [Command(CommandCode.CancelSendFileArg, Access.Login)]
        private ErrorCode CancelSendFile(Call call)
        {
            return CloseFileTransfer(call, true);
        }

        [Command(CommandCode.CancelReceiveFileArg, Access.Login)]
        private ErrorCode CancelReceiveFile(Call call)
        {
            return CloseFileTransfer(call, false);
        }

        [Command(CommandCode.SendFileDataArg, Access.Login)]
        private ErrorCode SendFileData(Call call)
        {
            FileTransfer transfer;
            ErrorCode code = FindFileTransfer(call, true, out transfer);
            if (code != ErrorCode.Success) return code;
            if (!transfer.Accepted || transfer.Data != null) return ErrorCode.操作失败;
            BinaryReader reader = call.Reader;
            transfer.Data = reader.ReadBytes((int)reader.ReadInt64());
            Monitor.PulseAll(m_Lock);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     交出发送方的数据，尚未送来时等待（等待时放开全局锁），交出后传送结束
        /// </summary>
        [Command(CommandCode.ReceiveFileDataArg, Access.Login)]
        private ErrorCode ReceiveFileData(Call call)
        {
            FileTransfer transfer;
            ErrorCode code = FindFileTransfer(call, false, out transfer);
            if (code != ErrorCode.Success) return code;
            if (!transfer.Accepted) return ErrorCode.操作失败;
            while (transfer.Data == null && !transfer.Closed)
            {
                if (!Monitor.Wait(m_Lock, 15000)) return ErrorCode.Request_Timeout;
            }
            if (transfer.Closed) return ErrorCode.文件任务被取消;
            m_FileTransfers.Remove(transfer.ID);
            call.Writer.Write(transfer.Data);
            return ErrorCode.Success;
        }
    }
}
