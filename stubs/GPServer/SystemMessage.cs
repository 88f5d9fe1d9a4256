// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：系统消息，即群聊天消息和群事件的消息。
// 每个用户有待取的消息和历史消息：取走或回执的消息转入历史。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    /// <summary>
    ///     系统消息的类型，传输值同客户端的 GPClient.Message.SystemMessageType
    /// </summary>
    public enum SystemMessageKind : byte
    {
        GroupMessage = 1,
        JoinGroup,
        AllowJoin,
        RefusedJoin,
        ExpelledGroup,
        ExitGroup
    }

    /// <summary>
    ///     一条系统消息：编号、创建时间（Unix 秒），Data 为其余部分：
    ///     byte 类型 | long 群编号 | byte 长度 + 群名 | long 用户编号 | byte 长度 + 群名片 | 各类型的 ushort 明文长度 + 密文
    /// </summary>
    public sealed class SystemMessage
    {
        public long ID { get; set; }

        public uint Time { get; set; }

        public byte[] Data { get; set; }
    }

    public partial class User
    {
        /// <summary>
        ///     待取的系统消息，按编号
        /// </summary>
        public List<SystemMessage> Messages { get; } = new List<SystemMessage>();

        /// <summary>
        ///     已取走或已回执的系统消息，按编号
        /// </summary>
        public List<SystemMessage> History { get; } = new List<SystemMessage>();

        /// <summary>
        ///     待取的消息转入历史
        /// </summary>
        public void Receive(SystemMessage message)
        {
            Messages.Remove(message);
            History.Add(message);
            History.Sort((a, b) => a.ID.CompareTo(b.ID));
        }
    }

    public partial class Server
    {
        /// <summary>
        ///     给 users 每人一条同一编号的消息。user 和 nikeName 为引起消息的用户及其群名片（申请者为其昵称），
        ///     data 为 null 时消息没有长度和密文
        /// </summary>
        internal SystemMessage Notify(IEnumerable<User> users, SystemMessageKind kind, Group group, User user, string nikeName, ushort length, byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)kind);
            writer.Write(group.ID);
            byte[] name = Encoding.UTF8.GetBytes(group.Name);
            writer.Write((byte)name.Length);
            writer.Write(name);
            writer.Write(user.ID);
            name = Encoding.UTF8.GetBytes(nikeName);
            writer.Write((byte)name.Length);
            writer.Write(name);
            if (data != null)
            {
                writer.Write(length);
                writer.Write(data);
            }
            SystemMessage message = new SystemMessage { ID = NextID(), Time = Function.LocalToUtcDateTime(DateTime.Now), Data = stream.ToArray() };
            foreach (User to in users) to.Messages.Add(message);
            return message;
        }

        /// <summary>
        ///     群聊天消息：以群 AES 密钥加密，发给其他成员
        /// </summary>
        [Command(CommandCode.SendGroupMessageArg, Access.Login)]
        private ErrorCode SendGroupMessage(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                ushort length = reader.ReadUInt16();
                byte[] data = reader.ReadBytes(Function.GetAesDataLength(length));
                SystemMessage message = Notify(group.Members.Where(m => m != member).Select(m => m.User), SystemMessageKind.GroupMessage, group, member.User, member.NikeName, length, data);
                call.Writer.Write(message.ID);
                call.Writer.Write(message.Time);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     按请求的时间范围（含边界，两种查询方式相同）、顺序和分页选出消息写入应答
        /// </summary>
        private static List<SystemMessage> SelectMessages(Call call, List<SystemMessage> messages)
        {
            BinaryReader reader = call.Reader;
            uint start = reader.ReadUInt32();
            uint stop = reader.ReadUInt32();
            long index = reader.ReadInt64();
            long count = reader.ReadInt64();
            reader.ReadByte();
            bool desc = reader.ReadBoolean();
            IEnumerable<SystemMessage> list = messages.Where(m => m.Time >= start && m.Time <= stop);
            if (desc) list = list.Reverse();
            List<SystemMessage> selected = list.Skip((int)Math.Min(index, int.MaxValue)).Take((int)Math.Min(count, int.MaxValue)).ToList();
            call.Writer.Write(selected.Count);
            foreach (SystemMessage message in selected)
            {
                call.Writer.Write(message.ID);
                call.Writer.Write(message.Time);
                call.Writer.Write(message.Data);
            }
            return selected;
        }

        [Command(CommandCode.GetSystemMessageArg, Access.Login)]
        private ErrorCode GetSystemMessage(Call call)
        {
            User user = call.Session.User;
            foreach (SystemMessage message in SelectMessages(call, user.Messages)) user.Receive(message);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetHistorySystemMessageArg, Access.Login)]
        private ErrorCode GetHistorySystemMessage(Call call)
        {
            SelectMessages(call, call.Session.User.History);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     删除编号在范围内（含边界）的待取和历史消息
        /// </summary>
        [Command(CommandCode.DeleteSystemMessageArg, Access.Login)]
        private ErrorCode DeleteSystemMessage(Call call)
        {
            long start = call.Reader.ReadInt64();
            long stop = call.Reader.ReadInt64();
            User user = call.Session.User;
            user.Messages.RemoveAll(m => m.ID >= start && m.ID <= stop);
            user.History.RemoveAll(m => m.ID >= start && m.ID <= stop);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     回执：确认已收到该消息，不必再取
        /// </summary>
        [Command(CommandCode.SendReceiptsArg, Access.Login)]
        private ErrorCode SendReceipts(Call call)
        {
            long id = call.Reader.ReadInt64();
            User user = call.Session.User;
            SystemMessage message = user.Messages.Find(m => m.ID == id);
            if (message == null) return user.History.Exists(m => m.ID == id) ? ErrorCode.Success : ErrorCode.InvalidParameters;
            user.Receive(message);
            return ErrorCode.Success;
        }
    }
}
