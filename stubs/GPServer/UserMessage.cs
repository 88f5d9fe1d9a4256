// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户之间的消息，以及客户端的活动状态。
using System;
using System.Collections.Generic;
using System.IO;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    /// <summary>
    ///     用户收到的消息，Data 为消息类型、所属群之后的全部数据（加密消息的长度、加密消息和附加消息）
    /// </summary>
    public sealed class UserMessage
    {
        public long ID { get; set; }

        public uint Time { get; set; }

        public User Sender { get; set; }

        public MessageType Type { get; set; }

        public long GroupID { get; set; }

        public byte[] Data { get; set; }
    }

    public partial class Session
    {
        /// <summary>
        ///     客户端最近通知的活动状态
        /// </summary>
        public ClientActiveState ActiveState { get; set; }
    }

    public partial class User
    {
        private readonly List<UserMessage> m_UserMessages = new List<UserMessage>();

        /// <summary>
        ///     收到的消息（没有取消息的指令，只在此保存）
        /// </summary>
        public List<UserMessage> UserMessages
        {
            get { return m_UserMessages; }
        }
    }

    public partial class Server
    {
        [Command(CommandCode.SendUserMessageArg, Access.Login)]
        private ErrorCode SendUserMessage(Call call)
        {
            BinaryReader reader = call.Reader;
            User receiver = OtherUser(call, reader.ReadInt64());
            if (receiver == null) return ErrorCode.USER_ID_NOT_FIND;
            UserMessage message = new UserMessage
            {
                ID = NextID(),
                Time = Function.LocalToUtcDateTime(DateTime.Now),
                Sender = call.Session.User,
                Type = (MessageType)reader.ReadByte(),
                GroupID = reader.ReadInt64(),
                Data = reader.ReadBytes((int)call.Length - 17)
            };
            receiver.UserMessages.Add(message);
            call.Writer.Write(message.ID);
            call.Writer.Write(message.Time);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ClientStateNotificationArg, Access.Login)]
        private ErrorCode ClientStateNotification(Call call)
        {
            call.Session.ActiveState = (ClientActiveState)call.Reader.ReadByte();
            Log("{0} is in state {1}", call.Session.User.Email, (byte)call.Session.ActiveState);
            return ErrorCode.Success;
        }
    }
}
