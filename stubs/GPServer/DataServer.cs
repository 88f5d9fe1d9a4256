// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：数据服务器。替身的每种数据服务器类型
// 各有一个本机回环地址上的监听端口，按句柄存放文件分片，只在内存中；用户服务器上的类型、图片和空间指令也在此。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using GPCommon;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     一种数据服务器类型和代替它的数据服务器（Listener.Tag 即为它）
    /// </summary>
    public partial class DataStore
    {
        public DataStore()
        {
            Accounts = new Dictionary<string, string>();
            Parts = new Dictionary<long, DataPart>();
        }

        public long TypeID { get; set; }

        public string Name { get; set; }

        public bool IsPublic { get; set; }

        /// <summary>
        ///     免验证，否则 DataServerVerLogin 要 Accounts 中的账号和密码
        /// </summary>
        public bool IsFreeVerification { get; set; }

        /// <summary>
        ///     私有类型所属的域，只有该域的用户可用；公有类型为 0
        /// </summary>
        public long DomainID { get; set; }

        /// <summary>
        ///     每个账号的空间（私有类型为整个域的空间）
        /// </summary>
        public long Capacity { get; set; }

        public Listener Listener { get; set; }

        /// <summary>
        ///     账号和密码
        /// </summary>
        public Dictionary<string, string> Accounts { get; private set; }

        /// <summary>
        ///     按句柄存放的文件分片
        /// </summary>
        public Dictionary<long, DataPart> Parts { get; private set; }

        /// <summary>
        ///     类型图片（PNG）及其更改时间（Unix 秒）
        /// </summary>
        public byte[] Picture { get; set; }

        public uint PictureTime { get; set; }
    }

    /// <summary>
    ///     数据服务器上的一个文件分片
    /// </summary>
    public partial class DataPart
    {
        public long Handle { get; set; }

        /// <summary>
        ///     所属的数据服务器信息（用户在该类型上的账号）
        /// </summary>
        public long ServerID { get; set; }

        public string NameSpace { get; set; }

        public User User { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    ///     域：注册时凭激活码加入，域的用户可用其私有数据服务器
    /// </summary>
    public class Domain
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public string ActivationCode { get; set; }
    }

    public partial class Session
    {
        private readonly HashSet<long> m_DataLogins = new HashSet<long>();

        /// <summary>
        ///     已在其上 DataServerVerLogin 的数据服务器类型
        /// </summary>
        public HashSet<long> DataLogins
        {
            get { return m_DataLogins; }
        }
    }

    public partial class Server
    {
        /// <summary>
        ///     数据服务器受理的指令
        /// </summary>
        public const string DataServer = "Data";

        private readonly List<DataStore> m_DataStores = new List<DataStore>();
        private readonly List<Domain> m_Domains = new List<Domain>();
        private string m_ActivationCode = "GPSERVER-DOMAIN";

        /// <summary>
        ///     替身的域的激活码，Start 之前设置
        /// </summary>
        public string ActivationCode
        {
            get { return m_ActivationCode; }
            set { m_ActivationCode = value; }
        }

        /// <summary>
        ///     数据服务器：两种公有类型（第二种要账号），一种替身的域的私有类型
        /// </summary>
        public IList<DataStore> DataStores
        {
            get { return m_DataStores; }
        }

        /// <summary>
        ///     开始各数据服务器，端口依次取自 ports，没有或为 0 时取空闲端口
        /// </summary>
        private void StartDataServers(int[] ports)
        {
            Domain domain = new Domain { ID = NextID(), Name = "GPServer domain", ActivationCode = ActivationCode };
            m_Domains.Add(domain);
            string[] names = { "public 1", "public 2", "private" };
            for (int i = 0; i < names.Length; i++)
            {
                DataStore store = new DataStore
                {
                    TypeID = NextID(),
                    Name = names[i],
                    IsPublic = i < 2,
                    IsFreeVerification = i != 1,
                    DomainID = i < 2 ? 0 : domain.ID,
                    Capacity = 1L << 30,
                    Picture = Picture(Color.FromArgb(0x40 * i, 0x80, 0xFF - 0x40 * i)),
                    PictureTime = Function.LocalToUtcDateTime(DateTime.Now)
                };
                store.Listener = Listen(DataServer, ports != null && i < ports.Length ? ports[i] : 0, store);
                m_DataStores.Add(store);
            }
        }

        private static byte[] Picture(Color color)
        {
            using (Bitmap bitmap = new Bitmap(48, 48))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream output = new MemoryStream())
            {
                graphics.Clear(color);
                bitmap.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        private DataStore FindStore(long typeID)
        {
            return m_DataStores.Find(s => s.TypeID == typeID);
        }

        /// <summary>
        ///     用户可用的类型：公有类型和其所在域的私有类型
        /// </summary>
        private List<DataStore> StoresOf(User user)
        {
            return m_DataStores.FindAll(s => s.DomainID == 0 || s.DomainID == user.DomainID);
        }

        /// <summary>
        ///     放开全局锁做网络读写（例如读完大的请求数据），做完再锁上，免得长传输挡住别的连接
        /// </summary>
        private T Unlocked<T>(Func<T> io)
        {
            Monitor.Exit(m_Lock);
            try
            {
                return io();
            }
            finally
            {
                Monitor.Enter(m_Lock);
            }
        }

        /// <summary>
        ///     类型信息：编号 | 名称 | 免验证 | 公有 | 地址数 1 | 主机 | 端口
        /// </summary>
        private void WriteServerType(Call call, DataStore store)
        {
            call.Writer.Write(store.TypeID);
            call.WriteString(store.Name);
            call.Writer.Write(store.IsFreeVerification);
            call.Writer.Write(store.IsPublic);
            call.Writer.Write((byte)1);
            call.WriteString(Host);
            call.Writer.Write((ushort)store.Listener.Port);
        }

        [Command(CommandCode.GetServerTypeListArg, Access.Login)]
        private ErrorCode GetServerTypeList(Call call)
        {
            List<DataStore> stores = StoresOf(call.Session.User);
            call.Writer.Write((long)stores.Count);
            foreach (DataStore store in stores) WriteServerType(call, store);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     一种类型的信息（任何类型都答，客户端据此探测公有类型的状态）、图片或图片更改时间
        /// </summary>
        [Command(CommandCode.GetPrivateServerTypeInfoArg, Access.Login)]
        [Command(CommandCode.GetServerPictureArg, Access.Login)]
        [Command(CommandCode.GetServerPictureChangeTimeArg, Access.Login)]
        private ErrorCode GetServerTypeInfo(Call call)
        {
            DataStore store = FindStore(call.Reader.ReadInt64());
            if (store == null) return ErrorCode.InvalidParameters;
            if (call.Command == CommandCode.GetServerPictureArg) call.Writer.Write(store.Picture);
            else if (call.Command == CommandCode.GetServerPictureChangeTimeArg) call.Writer.Write(store.PictureTime);
            else WriteServerType(call, store);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetDomainListArg, Access.Anyone)]
        private ErrorCode GetDomainList(Call call)
        {
            string query = Call.ReadString(call.Reader);
            List<Domain> domains = m_Domains.FindAll(d => d.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            call.Writer.Write((byte)domains.Count);
            foreach (Domain domain in domains)
            {
                call.Writer.Write(domain.ID);
                call.WriteString(domain.Name);
                call.Writer.Write((byte)0);
                // 验证方式：凭激活码加入
                byte[] verification = System.Text.Encoding.UTF8.GetBytes("activation code");
                call.Writer.Write((ushort)verification.Length);
                call.Writer.Write(verification);
            }
            return ErrorCode.Success;
        }

        /// <summary>
        ///     域在其各私有数据服务器上的总空间和已用空间，按类型编号排列
        /// </summary>
        [Command(CommandCode.GetDomainDataServerSpaceArg, Access.Login)]
        private ErrorCode GetDomainDataServerSpace(Call call)
        {
            long domainID = call.Session.User.DomainID;
            List<DataStore> stores = m_DataStores.FindAll(s => domainID != 0 && s.DomainID == domainID);
            call.Writer.Write((ushort)stores.Count);
            foreach (DataStore store in stores)
            {
                call.Writer.Write(store.Capacity);
                call.Writer.Write(store.Parts.Values.Sum(p => (long)p.Data.Length));
            }
            return ErrorCode.Success;
        }

        /// <summary>
        ///     用户的空间：其各数据服务器账号的空间之和，已用为其存放的个人文件分片之和（群文件的算在群里）
        /// </summary>
        [Command(CommandCode.GetUsedSpaceArg, Access.Login)]
        private ErrorCode GetUsedSpace(Call call)
        {
            User user = call.Session.User;
            call.Writer.Write(user.DataServers.Sum(s => FindStore(s.ServerTypeID).Capacity));
            call.Writer.Write(m_DataStores.Sum(s => s.Parts.Values.Where(p => p.User == user && p.NameSpace != null).Sum(p => (long)p.Data.Length)));
            return ErrorCode.Success;
        }

        private static DataStore Store(Call call)
        {
            return (DataStore)call.Listener.Tag;
        }

        /// <summary>
        ///     会话已在这一数据服务器上 DataServerVerLogin
        /// </summary>
        private static bool Verified(Call call)
        {
            return call.Session.DataLogins.Contains(Store(call).TypeID);
        }

        /// <summary>
        ///     会话的用户在这一数据服务器上 serverID 账号下的分片，没有时为 null
        /// </summary>
        private static DataPart FindPart(Call call, string nameSpace, long serverID, long handle)
        {
            DataPart part;
            if (!Store(call).Parts.TryGetValue(handle, out part)) return null;
            return part.ServerID == serverID && part.NameSpace == nameSpace && part.User == call.Session.User ? part : null;
        }

        [Command(CommandCode.GetDataServerState, Access.Anyone, Server = DataServer)]
        private ErrorCode GetDataServerState(Call call)
        {
            // 回传客户端的发送时间，客户端据此算出延迟
            call.Writer.Write(call.Reader.ReadInt64());
            call.Writer.Write((byte)DataServerState.Normal);
            return ErrorCode.Success;
        }

        [Command(CommandCode.HeartBeat, Access.Login, Server = DataServer)]
        private ErrorCode DataHeartBeat(Call call)
        {
            return ErrorCode.Success;
        }

        /// <summary>
        ///     登录数据服务器：私有类型只许其域的用户，要验证的类型查账号和密码
        /// </summary>
        [Command(CommandCode.DataServerVerLogin, Access.Login, Server = DataServer)]
        private ErrorCode DataServerVerLogin(Call call)
        {
            string account = Call.ReadString(call.Reader);
            string password = Call.ReadString(call.Reader);
            DataStore store = Store(call);
            if (!StoresOf(call.Session.User).Contains(store)) return ErrorCode.USERNAME_ERROR;
            if (!store.IsFreeVerification)
            {
                string expected;
                if (!store.Accounts.TryGetValue(account, out expected)) return ErrorCode.USERNAME_ERROR;
                if (expected != password) return ErrorCode.LOGIN_PWD_ERROR;
            }
            call.Session.DataLogins.Add(store.TypeID);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     新建分片，撤销事务时删去
        /// </summary>
        [Command(CommandCode.CreateFile, Access.Login, Server = DataServer)]
        private ErrorCode CreateFile(Call call)
        {
            BinaryReader reader = call.Reader;
            string nameSpace = Call.ReadString(reader);
            long serverID = reader.ReadInt64();
            long length = reader.ReadInt64();
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            if (!Verified(call)) return ErrorCode.NotLogged;
            DataStore store = Store(call);
            User user = call.Session.User;
            if (transaction == null || length < 0 || !user.DataServers.Exists(s => s.ServerID == serverID && s.ServerTypeID == store.TypeID)) return ErrorCode.InvalidParameters;
            DataPart part = new DataPart { Handle = NextID(), ServerID = serverID, NameSpace = nameSpace, User = user, Data = new byte[length] };
            store.Parts.Add(part.Handle, part);
            transaction.Undo.Add(() => store.Parts.Remove(part.Handle));
            call.Writer.Write(part.Handle);
            return ErrorCode.Success;
        }

        [Command(CommandCode.OpenFile, Access.Login, Server = DataServer)]
        private ErrorCode OpenFile(Call call)
        {
            BinaryReader reader = call.Reader;
            DataPart part = FindPart(call, Call.ReadString(reader), reader.ReadInt64(), reader.ReadInt64());
            if (!Verified(call)) return ErrorCode.NotLogged;
            if (part == null) return ErrorCode.文件不存在;
            call.Writer.Write((long)part.Data.Length);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     写入分片：请求数据（可达数 MB）在全局锁之外读完
        /// </summary>
        [Command(CommandCode.WriteFile, Access.Login, Server = DataServer)]
        private ErrorCode WriteFile(Call call)
        {
            BinaryReader reader = Unlocked(() => call.Reader);
            return WritePart(call, FindPart(call, Call.ReadString(reader), reader.ReadInt64(), reader.ReadInt64()), reader);
        }

        /// <summary>
        ///     读出请求所指的位置、长度和数据，写入分片
        /// </summary>
        private ErrorCode WritePart(Call call, DataPart part, BinaryReader reader)
        {
            long position = reader.ReadInt64();
            long length = reader.ReadInt64();
            if (!Verified(call)) return ErrorCode.NotLogged;
            if (part == null) return ErrorCode.文件不存在;
            if (position < 0 || length < 0 || position + length > part.Data.Length) return ErrorCode.InvalidParameters;
            byte[] data = reader.ReadBytes((int)length);
            if (data.Length != length) return ErrorCode.InvalidParameters;
            data.CopyTo(part.Data, position);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ReadFile, Access.Login, Server = DataServer)]
        private ErrorCode ReadFile(Call call)
        {
            BinaryReader reader = call.Reader;
            return ReadPart(call, FindPart(call, Call.ReadString(reader), reader.ReadInt64(), reader.ReadInt64()), reader);
        }

        /// <summary>
        ///     读出请求所指的位置和长度，以分片中的这段数据应答
        /// </summary>
        private ErrorCode ReadPart(Call call, DataPart part, BinaryReader reader)
        {
            long position = reader.ReadInt64();
            long length = reader.ReadInt64();
            if (!Verified(call)) return ErrorCode.NotLogged;
            if (part == null) return ErrorCode.文件不存在;
            if (position < 0 || length < 0 || position + length > part.Data.Length) return ErrorCode.InvalidParameters;
            // 应答在全局锁之外发送
            call.Writer.Write(part.Data, (int)position, (int)length);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     删除分片，提交事务时生效
        /// </summary>
        [Command(CommandCode.DeleteFile, Access.Login, Server = DataServer)]
        private ErrorCode DeleteFile(Call call)
        {
            BinaryReader reader = call.Reader;
            DataPart part = FindPart(call, Call.ReadString(reader), reader.ReadInt64(), reader.ReadInt64());
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            if (!Verified(call)) return ErrorCode.NotLogged;
            if (part == null) return ErrorCode.文件不存在;
            if (transaction == null) return ErrorCode.InvalidParameters;
            DataStore store = Store(call);
            transaction.Commit.Add(() => store.Parts.Remove(part.Handle));
            return ErrorCode.Success;
        }
    }
}
