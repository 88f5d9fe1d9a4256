// 服务器的替身：代替客户端所连接的用户服务器、公钥服务器和数据服务器，只供开发和测试用。
// 状态只保存在内存中，只在本机回环地址上监听。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using GPCommon;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     服务器替身的核心：各服务器共用的帧格式、指令分发、会话表和用户表。
    ///     指令处理方法按业务分在各 partial 文件中，以 CommandAttribute 标注后由构造函数登记
    /// </summary>
    public partial class Server : IDisposable
    {
        /// <summary>
        ///     用户服务器受理的指令
        /// </summary>
        public const string UserServer = "User";

        /// <summary>
        ///     公钥服务器受理的指令
        /// </summary>
        public const string PublicKeyServer = "PublicKey";

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, Dictionary<CommandCode, Handler>> m_Handlers = new Dictionary<string, Dictionary<CommandCode, Handler>>();
        private readonly List<Listener> m_Listeners = new List<Listener>();
        private readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();
        private readonly Dictionary<long, User> m_Users = new Dictionary<long, User>();
        private readonly RandomNumberGenerator m_Random = RandomNumberGenerator.Create();
        private long m_NextID;

        public Server()
        {
            Host = "127.0.0.1";
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (CommandAttribute command in method.GetCustomAttributes(typeof(CommandAttribute), false))
                {
                    Dictionary<CommandCode, Handler> handlers;
                    if (!m_Handlers.TryGetValue(command.Server, out handlers)) m_Handlers[command.Server] = handlers = new Dictionary<CommandCode, Handler>();
                    handlers.Add(command.Code, new Handler(command.Access, (Func<Call, ErrorCode>)Delegate.CreateDelegate(typeof(Func<Call, ErrorCode>), this, method)));
                }
            }
        }

        /// <summary>
        ///     发给客户端的本机地址（公钥服务器、数据服务器的主机）
        /// </summary>
        public string Host { get; set; }

        public int UserPort
        {
            get { return Port(UserServer); }
        }

        public int PublicKeyPort
        {
            get { return Port(PublicKeyServer); }
        }

        /// <summary>
        ///     日志：邮件（验证码）、验证码、Bug 报告等，每次一行
        /// </summary>
        public event Action<string> Logged;

        /// <summary>
        ///     开始监听用户服务器、公钥服务器和各数据服务器，端口为 0 时取空闲端口
        /// </summary>
        public void Start(int userPort = 0, int publicKeyPort = 0, params int[] dataPorts)
        {
            Listen(UserServer, userPort, null);
            Listen(PublicKeyServer, publicKeyPort, null);
            StartDataServers(dataPorts);
        }

        /// <summary>
        ///     在回环地址的 port 端口受理 server 类的指令，port 为 0 时取空闲端口
        /// </summary>
        public Listener Listen(string server, int port, object tag)
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            Listener listener = new Listener(server, tcp, tag);
            lock (m_Lock) m_Listeners.Add(listener);
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            return listener;
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                foreach (Listener listener in m_Listeners) listener.Tcp.Stop();
                m_Listeners.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private int Port(string server)
        {
            lock (m_Lock) return m_Listeners.Find(l => l.Server == server).Port;
        }

        private void Accept(Listener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.Tcp.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Serve(listener, client));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        ///     一个连接一条指令：44 字节请求头（ushort 版本 | 32 字节会话 ID | ushort 指令 | long 明文长度）和请求数据，
        ///     应答为 ushort 结果码 | long 明文长度和应答数据
        /// </summary>
        private void Serve(Listener listener, TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream net = client.GetStream())
                {
                    client.NoDelay = true;
                    client.ReceiveTimeout = 20000;
                    client.SendTimeout = 20000;
                    byte[] head = new byte[44];
                    // ClientBase 的构造函数连接后即关闭，不发指令
                    if (!ReadAll(net, head)) return;
                    byte[] id = new byte[32];
                    Array.Copy(head, 2, id, 0, 32);
                    Call call = new Call(listener, (CommandCode)BitConverter.ToUInt16(head, 34), BitConverter.ToInt64(head, 36), net);

                    ErrorCode code;
                    AesCodec key;
                    lock (m_Lock)
                    {
                        code = Dispatch(call, Hex(id));
                        key = call.RawReply || call.Session == null ? null : call.Session.Key;
                    }

                    byte[] payload = call.Output.ToArray();
                    MemoryStream reply = new MemoryStream();
                    reply.Write(BitConverter.GetBytes((ushort)code), 0, 2);
                    reply.Write(BitConverter.GetBytes((long)payload.Length), 0, 8);
                    EncryptionStream stream = new EncryptionStream(reply, key == null ? null : new UnsafeAesCodec(key.KeyData), payload.Length);
                    stream.Write(payload, 0, payload.Length);
                    stream.Flush();
                    net.Write(reply.GetBuffer(), 0, (int)reply.Length);

                    // 先关闭发送方向，再读完客户端余下的数据，免得关闭时以 RST 冲掉应答
                    client.Client.Shutdown(SocketShutdown.Send);
                    while (net.Read(head, 0, head.Length) > 0) { }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
        }

        private ErrorCode Dispatch(Call call, string sessionID)
        {
            Dictionary<CommandCode, Handler> handlers;
            Handler handler;
            if (!m_Handlers.TryGetValue(call.Listener.Server, out handlers) || !handlers.TryGetValue(call.Command, out handler))
            {
                Log("{0} server: command {1} not handled", call.Listener.Server, call.Command);
                return ErrorCode.无效命令;
            }

            Session session;
            m_Sessions.TryGetValue(sessionID, out session);
            if (session != null && session.Kicked)
            {
                if (handler.Access != Access.Anyone) return ErrorCode.登录设备被强迫下线;
                session = null;
            }
            call.Session = session;
            if (handler.Access == Access.Login && (session == null || !session.Logged)) return ErrorCode.NotLogged;
            if (handler.Access == Access.Session && session == null) return ErrorCode.SESSION_ID_ERROR;

            try
            {
                return handler.Method(call);
            }
            catch (Exception e)
            {
                Log("{0} failed: {1}", call.Command, e.Message);
                return ErrorCode.InvalidParameters;
            }
        }

        private static bool ReadAll(Stream stream, byte[] buffer)
        {
            int length = 0;
            while (length < buffer.Length)
            {
                int readed = stream.Read(buffer, length, buffer.Length - length);
                if (readed <= 0) return false;
                length += readed;
            }
            return true;
        }

        /// <summary>
        ///     新会话，ID 为 32 个随机字节
        /// </summary>
        private Session NewSession()
        {
            byte[] id = new byte[32];
            m_Random.GetBytes(id);
            Session session = new Session(id);
            m_Sessions.Add(Hex(id), session);
            return session;
        }

        private void EndSession(Session session)
        {
            m_Sessions.Remove(Hex(session.ID));
        }

        /// <summary>
        ///     新的编号（用户、事务等共用）
        /// </summary>
        private long NextID()
        {
            return ++m_NextID;
        }

        /// <summary>
        ///     随机数字串，用作验证码
        /// </summary>
        private string NewCode(int digits)
        {
            byte[] data = new byte[digits];
            m_Random.GetBytes(data);
            char[] code = new char[digits];
            for (int i = 0; i < digits; i++) code[i] = (char)('0' + data[i] % 10);
            return new string(code);
        }

        /// <summary>
        ///     按邮箱找用户（含尚未提交注册的）
        /// </summary>
        private User FindUser(string email)
        {
            foreach (User user in m_Users.Values)
            {
                if (string.Equals(user.Email, email, StringComparison.OrdinalIgnoreCase)) return user;
            }
            return null;
        }

        /// <summary>
        ///     没有邮件服务器：邮件写入日志
        /// </summary>
        private void Mail(string to, string text)
        {
            Log("mail to {0}: {1}", to, text);
        }

        internal void Log(string format, params object[] args)
        {
            Action<string> logged = Logged;
            if (logged != null) logged(string.Format(format, args));
        }

        internal static string Hex(byte[] data)
        {
            return Function.BytesToHex(data);
        }

        /// <summary>
        ///     解密 AES 或 RSA 数据，截取明文长度
        /// </summary>
        internal static byte[] Decrypt(ICryptographyCodec codec, byte[] data, int length)
        {
            byte[] plain = codec.Decrypt(data, 0, data.Length);
            Array.Resize(ref plain, length);
            return plain;
        }
    }

    /// <summary>
    ///     一个监听端口
    /// </summary>
    public sealed class Listener
    {
        internal Listener(string server, TcpListener tcp, object tag)
        {
            Server = server;
            Tcp = tcp;
            Tag = tag;
        }

        /// <summary>
        ///     受理哪一类服务器的指令
        /// </summary>
        public string Server { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)Tcp.LocalEndpoint).Port; }
        }

        /// <summary>
        ///     该端口所代表的对象（例如某一数据服务器）
        /// </summary>
        public object Tag { get; private set; }

        internal TcpListener Tcp { get; private set; }
    }
}
