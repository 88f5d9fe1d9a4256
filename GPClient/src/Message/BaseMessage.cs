using System;
using System.IO;
using GPCommon;

namespace GPClient.Message
{
    /// <summary>
    ///     系统消息：long 消息编号 | uint 创建时间（Unix 秒）| byte 消息类型 | 各类型自己的数据
    /// </summary>
    public abstract class BaseMessage
    {
        /// <summary>
        ///     消息编号
        /// </summary>
        public long MessageID { get; set; }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     消息类型
        /// </summary>
        public SystemMessageType MessageType { get; set; }

        /// <summary>
        ///     读取一条消息，按消息类型构造对应的子类
        /// </summary>
        public static BaseMessage GetMessage(BinaryReader br)
        {
            long id = br.ReadInt64();
            DateTime time = Function.UtcToLocalDateTime(br.ReadUInt32());
            BaseMessage message = SystemMessageType.CreateMessage(br.ReadByte());
            message.MessageID = id;
            message.CreationTime = time;
            message.Read(br);
            return message;
        }

        /// <summary>
        ///     读取该类型自己的数据
        /// </summary>
        protected abstract void Read(BinaryReader br);
    }
}
