// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户的数据服务器信息（账号数据由客户端
// 加密，用户服务器读不懂）和数据迁移。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    public partial class User
    {
        private readonly List<EncryptedServerInfo> m_DataServers = new List<EncryptedServerInfo>();

        /// <summary>
        ///     用户的数据服务器信息
        /// </summary>
        public List<EncryptedServerInfo> DataServers
        {
            get { return m_DataServers; }
        }

        /// <summary>
        ///     创建了的数据迁移复制到目标数据服务器上的分片，没有迁移时为 null
        /// </summary>
        public List<KeyValuePair<DataStore, DataPart>> Migration { get; set; }

        /// <summary>
        ///     数据迁移已完成
        /// </summary>
        public bool Migrated { get; set; }
    }

    public partial class Server
    {
        private static EncryptedServerInfo FindServerInfo(User user, long serverID)
        {
            return user.DataServers.Find(s => s.ServerID == serverID);
        }

        [Command(CommandCode.CreateDataServerInfoArg, Access.Login)]
        private ErrorCode CreateDataServerInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            DataStore store = FindStore(reader.ReadInt64());
            ushort length = reader.ReadUInt16();
            User user = call.Session.User;
            if (store == null || !StoresOf(user).Contains(store)) return ErrorCode.InvalidParameters;
            EncryptedServerInfo info = new EncryptedServerInfo
            {
                ServerID = NextID(),
                ServerTypeID = store.TypeID,
                CreationTime = DateTime.Now,
                EncryptedDataLength = length,
                EncryptedData = reader.ReadBytes(Function.GetAesDataLength(length))
            };
            user.DataServers.Add(info);
            call.Writer.Write(info.ServerID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetAllDataServerListArg, Access.Login)]
        [Command(CommandCode.GetDataServerInfoListArg, Access.Login)]
        private ErrorCode GetDataServerInfoList(Call call)
        {
            WriteServerInfos(call, call.Session.User.DataServers);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     数据服务器信息列表（用户的或群的）：long 个数和各服务器信息
        /// </summary>
        private static void WriteServerInfos(Call call, List<EncryptedServerInfo> list)
        {
            call.Writer.Write((long)list.Count);
            foreach (EncryptedServerInfo info in list)
            {
                call.Writer.Write(info.ServerID);
                call.Writer.Write(info.NewServerID);
                call.Writer.Write(info.ServerTypeID);
                call.Writer.Write(Function.LocalToUtcDateTime(info.CreationTime));
                call.Writer.Write(info.EncryptedDataLength);
                call.Writer.Write(info.EncryptedData);
            }
        }

        [Command(CommandCode.ModifyDataServerInfoArg, Access.Login)]
        private ErrorCode ModifyDataServerInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            EncryptedServerInfo info = FindServerInfo(call.Session.User, reader.ReadInt64());
            ushort length = (ushort)reader.ReadInt64();
            if (info == null) return ErrorCode.InvalidParameters;
            info.EncryptedDataLength = length;
            info.EncryptedData = reader.ReadBytes(Function.GetAesDataLength(length));
            return ErrorCode.Success;
        }

        /// <summary>
        ///     记下要把一个数据服务器上的数据迁到另一个上
        /// </summary>
        [Command(CommandCode.CreateDataMigrationInfoArg, Access.Login)]
        private ErrorCode CreateDataMigrationInfo(Call call)
        {
            User user = call.Session.User;
            EncryptedServerInfo original = FindServerInfo(user, call.Reader.ReadInt64());
            EncryptedServerInfo target = FindServerInfo(user, call.Reader.ReadInt64());
            if (original == null || target == null || original == target || user.Migration != null) return ErrorCode.InvalidParameters;
            original.NewServerID = target.ServerID;
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateDataMigrationArg, Access.Login)]
        private ErrorCode CreateDataMigration(Call call)
        {
            User user = call.Session.User;
            if (user.Migration != null) return ErrorCode.命令不受理;
            if (!user.DataServers.Exists(s => s.NewServerID != 0)) return ErrorCode.InvalidParameters;
            user.Migration = new List<KeyValuePair<DataStore, DataPart>>();
            return ErrorCode.Success;
        }

        /// <summary>
        ///     把各源数据服务器上该用户的分片复制到目标数据服务器上（源上的留着，客户端仍按源读取）
        /// </summary>
        [Command(CommandCode.MigrateDataArg, Access.Login)]
        private ErrorCode MigrateData(Call call)
        {
            User user = call.Session.User;
            if (user.Migration == null || user.Migrated) return ErrorCode.命令不受理;
            foreach (EncryptedServerInfo original in user.DataServers.Where(s => s.NewServerID != 0))
            {
                EncryptedServerInfo target = FindServerInfo(user, original.NewServerID);
                DataStore to = FindStore(target.ServerTypeID);
                foreach (DataPart part in FindStore(original.ServerTypeID).Parts.Values.Where(p => p.ServerID == original.ServerID).ToList())
                {
                    DataPart copy = new DataPart { Handle = NextID(), ServerID = target.ServerID, NameSpace = part.NameSpace, User = user, Data = (byte[])part.Data.Clone() };
                    to.Parts.Add(copy.Handle, copy);
                    user.Migration.Add(new KeyValuePair<DataStore, DataPart>(to, copy));
                }
            }
            user.Migrated = true;
            return ErrorCode.Success;
        }

        /// <summary>
        ///     迁移完成为 Success，尚未迁移为 数据未下载完成，没有迁移为 NonContent
        /// </summary>
        [Command(CommandCode.GetMigrationProgressArg, Access.Login)]
        private ErrorCode GetMigrationProgress(Call call)
        {
            User user = call.Session.User;
            if (user.Migration == null) return ErrorCode.NonContent;
            return user.Migrated ? ErrorCode.Success : ErrorCode.数据未下载完成;
        }

        /// <summary>
        ///     撤消迁移：删去复制的分片，忘掉迁移信息
        /// </summary>
        [Command(CommandCode.RevokeMigrationArg, Access.Login)]
        private ErrorCode RevokeMigration(Call call)
        {
            User user = call.Session.User;
            if (user.Migration == null) return ErrorCode.NonContent;
            foreach (KeyValuePair<DataStore, DataPart> copy in user.Migration) copy.Key.Parts.Remove(copy.Value.Handle);
            foreach (EncryptedServerInfo info in user.DataServers) info.NewServerID = 0;
            user.Migration = null;
            user.Migrated = false;
            return ErrorCode.Success;
        }
    }
}
