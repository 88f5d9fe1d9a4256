// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：一条指令的请求和应答。
using System;
using System.IO;
using System.Text;
using GPCommon;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     一条指令：按请求头声明的明文长度读取请求数据，应答数据先写入 Output
    /// </summary>
    public sealed class Call
    {
        private readonly Stream m_Net;
        private BinaryReader m_Reader;

        internal Call(Listener listener, CommandCode command, long length, Stream net)
        {
            Listener = listener;
            Command = command;
            Length = length;
            m_Net = net;
            Output = new MemoryStream();
            Writer = new BinaryWriter(Output);
        }

        public Listener Listener { get; private set; }

        public CommandCode Command { get; private set; }

        /// <summary>
        ///     请求头声明的请求数据明文长度
        /// </summary>
        public long Length { get; private set; }

        /// <summary>
        ///     请求头中的会话，没有时为 null
        /// </summary>
        public Session Session { get; internal set; }

        /// <summary>
        ///     以会话此时的密钥解密读取请求数据，会话尚无密钥时原样读取
        /// </summary>
        public BinaryReader Reader
        {
            get { return Read(Session == null ? null : Session.Key); }
        }

        /// <summary>
        ///     原样读取请求数据（客户端直接写 stream.BaseStream 的指令）
        /// </summary>
        public BinaryReader RawReader
        {
            get { return Read(null); }
        }

        /// <summary>
        ///     首次读取时按请求头声明的长度读完请求数据
        /// </summary>
        private BinaryReader Read(AesCodec key)
        {
            if (m_Reader != null) return m_Reader;
            byte[] data = new byte[key == null ? Length : Function.GetAesDataLength((int)Length)];
            for (int length = 0, readed; length < data.Length; length += readed)
            {
                readed = m_Net.Read(data, length, data.Length - length);
                if (readed <= 0) throw new EndOfStreamException();
            }
            return m_Reader = new BinaryReader(new EncryptionStream(new MemoryStream(data), key == null ? null : new UnsafeAesCodec(key.KeyData), Length));
        }

        /// <summary>
        ///     应答数据，发送时以会话密钥加密，RawReply 时原样发送
        /// </summary>
        public MemoryStream Output { get; private set; }

        public BinaryWriter Writer { get; private set; }

        /// <summary>
        ///     应答数据原样发送（客户端直接读 stream.BaseStream 的指令）
        /// </summary>
        public bool RawReply { get; set; }

        /// <summary>
        ///     读取一字节长度前缀的 UTF8 字符串
        /// </summary>
        public static string ReadString(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte()));
        }

        /// <summary>
        ///     写入一字节长度前缀的 UTF8 字符串
        /// </summary>
        public void WriteString(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            Writer.Write((byte)data.Length);
            Writer.Write(data);
        }
    }

    /// <summary>
    ///     指令要求的会话状态
    /// </summary>
    public enum Access
    {
        /// <summary>
        ///     不需要会话
        /// </summary>
        Anyone,

        /// <summary>
        ///     需要会话（例如尚未登录的登录会话或注册会话）
        /// </summary>
        Session,

        /// <summary>
        ///     需要已登录的会话
        /// </summary>
        Login
    }

    /// <summary>
    ///     标注 Server 的指令处理方法：ErrorCode 方法名(Call call)
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(CommandCode code, Access access)
        {
            Code = code;
            Access = access;
            Server = GPServer.Server.UserServer;
        }

        public CommandCode Code { get; private set; }

        public Access Access { get; private set; }

        /// <summary>
        ///     受理该指令的服务器，默认为用户服务器
        /// </summary>
        public string Server { get; set; }
    }

    internal sealed class Handler
    {
        public Handler(Access access, Func<Call, ErrorCode> method)
        {
            Access = access;
            Method = method;
        }

        public Access Access { get; private set; }

        public Func<Call, ErrorCode> Method { get; private set; }
    }
}
