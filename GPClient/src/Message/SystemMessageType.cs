/*
 * Defines a closed set of system message kinds, each pairing the byte sent on the wire with a name
 * and a factory for its message object. CreateMessage maps an incoming byte to the matching entry,
 * builds the message and stamps its MessageType. Equality and hashing use only the byte, so two
 * instances with the same value can stand in for each other.
 */
using System;
using System.IO;

namespace GPClient.Message
{
    /// <summary>
    ///     系统消息的类型，在消息中以 byte 传输：1 群组聊天，2 申请加入，3 允许加入，4 拒绝加入，5 被移出，6 退出。
    ///     GroupMessageType 与 GroupMessage 是同一类型，ToString 给出 GroupMessage，与保存的字符串一致
    /// </summary>
    public struct SystemMessageType
    {
        /// <summary>
        ///     群组聊天消息
        /// </summary>
        public static readonly SystemMessageType GroupMessage = new SystemMessageType(1, "GroupMessage", () => new GroupMessage());

        /// <summary>
        ///     同群组聊天消息
        /// </summary>
        public static readonly SystemMessageType GroupMessageType = GroupMessage;

        /// <summary>
        ///     申请加入群组
        /// </summary>
        public static readonly SystemMessageType JoinGroup = new SystemMessageType(2, "JoinGroup", () => new JoinGroup());

        /// <summary>
        ///     允许加入群组
        /// </summary>
        public static readonly SystemMessageType AllowJoin = new SystemMessageType(3, "AllowJoin", () => new AllowJoin());

        /// <summary>
        ///     拒绝加入群组
        /// </summary>
        public static readonly SystemMessageType RefusedJoin = new SystemMessageType(4, "RefusedJoin", () => new RefusedJoin());

        /// <summary>
        ///     被移出群组
        /// </summary>
        public static readonly SystemMessageType ExpelledGroup = new SystemMessageType(5, "ExpelledGroup", () => new ExpelledGroup());

        /// <summary>
        ///     退出群组
        /// </summary>
        public static readonly SystemMessageType ExitGroup = new SystemMessageType(6, "ExitGroup", () => new ExitGroup());

        /// <summary>
        /// Static initializers run in text order, so this array must stay below the six fields it
        /// lists. GroupMessageType is left out because it holds the same value as GroupMessage.
        /// </summary>
        private static readonly SystemMessageType[] All = { GroupMessage, JoinGroup, AllowJoin, RefusedJoin, ExpelledGroup, ExitGroup };

        private readonly byte m_Value;
        private readonly string m_Name;
        private readonly Func<BaseMessage> m_Create;

        private SystemMessageType(byte value, string name, Func<BaseMessage> create)
        {
            m_Value = value;
            m_Name = name;
            m_Create = create;
        }

        /// <summary>
        ///     按传输的值取得类型并构造该类型的消息
        /// </summary>
        internal static BaseMessage CreateMessage(byte value)
        {
            // This is a linear search over six entries. For example, byte 3 matches AllowJoin,
            // whose factory returns a new AllowJoin object on every call.
            foreach (SystemMessageType type in All)
            {
                if (type.m_Value == value)
                {
                    BaseMessage message = type.m_Create();
                    message.MessageType = type;
                    return message;
                }
            }
            // A byte with no entry, such as 0 or 7, throws rather than returning null.
            throw new InvalidDataException("未知的消息类型 " + value);
        }

        /// <summary>
        /// Only the byte is compared, so GroupMessageType == GroupMessage is true and the name and
        /// factory play no part.
        /// </summary>
        public static bool operator ==(SystemMessageType a, SystemMessageType b)
        {
            return a.m_Value == b.m_Value;
        }

        public static bool operator !=(SystemMessageType a, SystemMessageType b)
        {
            return a.m_Value != b.m_Value;
        }

        public override bool Equals(object obj)
        {
            return obj is SystemMessageType && this == (SystemMessageType)obj;
        }

        public override int GetHashCode()
        {
            // The byte itself serves as the hash, which agrees with the equality above.
            return m_Value;
        }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
