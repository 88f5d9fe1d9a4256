// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：群文件。分片在群的各数据服务器上，
// 文件信息和预览在用户服务器上，文件名、数据和预览为客户端以群密钥加密后的数据。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    public partial class DataPart
    {
        /// <summary>
        ///     群文件的分片所属的群（NameSpace 为 null），个人文件的分片为 0
        /// </summary>
        public long GroupID { get; set; }
    }

    public partial class Server
    {
        private readonly List<EncryptedGroupFileInfo> m_GroupFiles = new List<EncryptedGroupFileInfo>();
        private readonly Dictionary<long, KeyValuePair<ushort, byte[]>> m_GroupFilePreviews = new Dictionary<long, KeyValuePair<ushort, byte[]>>();

        /// <summary>
        ///     上传者本人、群主和管理员可以删除群文件
        /// </summary>
        private static bool CanDelete(GroupMember member, long userID)
        {
            return member.User.ID == userID || member.Type <= GroupMemberType.GroupManager;
        }

        /// <summary>
        ///     群在这一数据服务器上 userID 上传的分片，没有时为 null
        /// </summary>
        private static DataPart FindGroupPart(Call call, Group group, long serverID, long userID, long handle)
        {
            DataPart part;
            if (!Store(call).Parts.TryGetValue(handle, out part)) return null;
            return part.GroupID == group.ID && part.ServerID == serverID && part.User.ID == userID ? part : null;
        }

        /// <summary>
        ///     读出 时间范围（Unix 秒，含边界），取群的文件
        /// </summary>
        private List<EncryptedGroupFileInfo> GroupFiles(Group group, BinaryReader reader)
        {
            uint start = reader.ReadUInt32();
            uint stop = reader.ReadUInt32();
            return m_GroupFiles.FindAll(f => f.GroupID == group.ID && Function.LocalToUtcDateTime(f.CreationTime) >= start && Function.LocalToUtcDateTime(f.CreationTime) <= stop);
        }

        /// <summary>
        ///     群的数据服务器，成员以群密钥解开账号和密码
        /// </summary>
        [Command(CommandCode.GetGroupDataServerListArg, Access.Login)]
        private ErrorCode GetGroupDataServerList(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                WriteServerInfos(call, group.Servers);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     新建群文件信息，提交事务时才列出
        /// </summary>
        [Command(CommandCode.CreateGroupFileInfoArg, Access.Login)]
        private ErrorCode CreateGroupFileInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                EncryptedGroupFileInfo file = new EncryptedGroupFileInfo { GroupID = group.ID, FileID = NextID(), UserID = member.User.ID, CreationTime = DateTime.Now };
                file.EncryptedFileNameLength = reader.ReadByte();
                file.EncryptedFileName = reader.ReadBytes(Function.GetAesDataLength(file.EncryptedFileNameLength));
                file.EncryptedDataLength = reader.ReadUInt16();
                file.EncryptedData = reader.ReadBytes(Function.GetAesDataLength(file.EncryptedDataLength));
                Transaction transaction = FindTransaction(call, reader.ReadInt64());
                if (transaction == null) return ErrorCode.InvalidParameters;
                transaction.Done(() => { });
                transaction.Commit.Add(() => m_GroupFiles.Add(file));
                call.Writer.Write(file.FileID);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     删除群文件信息和预览，提交事务时生效
        /// </summary>
        [Command(CommandCode.DeleteGroupFileInfoArg, Access.Login)]
        private ErrorCode DeleteGroupFileInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                long fileID = reader.ReadInt64();
                Transaction transaction = FindTransaction(call, reader.ReadInt64());
                EncryptedGroupFileInfo file = m_GroupFiles.Find(f => f.GroupID == group.ID && f.FileID == fileID);
                if (file == null) return ErrorCode.文件不存在;
                if (!CanDelete(member, file.UserID)) return ErrorCode.无编辑权限;
                if (transaction == null) return ErrorCode.InvalidParameters;
                transaction.Done(() => { });
                transaction.Commit.Add(() =>
                {
                    m_GroupFiles.Remove(file);
                    m_GroupFilePreviews.Remove(file.FileID);
                });
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.GetGroupFileCountArg, Access.Login)]
        private ErrorCode GetGroupFileCount(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                call.Writer.Write((long)GroupFiles(group, call.Reader).Count);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     按时间范围（两种查询方式相同）、创建的先后或倒序和分页列出群文件
        /// </summary>
        [Command(CommandCode.GetGroupFileListArg, Access.Login)]
        private ErrorCode GetGroupFileList(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                IEnumerable<EncryptedGroupFileInfo> files = GroupFiles(group, reader);
                long index = reader.ReadInt64();
                long count = reader.ReadInt64();
                reader.ReadByte();
                if (reader.ReadBoolean()) files = files.Reverse();
                List<EncryptedGroupFileInfo> list = files.Skip((int)Math.Min(index, int.MaxValue)).Take((int)Math.Min(count, int.MaxValue)).ToList();
                call.Writer.Write((long)list.Count);
                foreach (EncryptedGroupFileInfo file in list)
                {
                    call.Writer.Write(file.FileID);
                    call.Writer.Write(file.UserID);
                    call.Writer.Write(Function.LocalToUtcDateTime(file.CreationTime));
                    call.Writer.Write(file.EncryptedFileNameLength);
                    call.Writer.Write(file.EncryptedFileName);
                    call.Writer.Write(file.EncryptedDataLength);
                    call.Writer.Write(file.EncryptedData);
                }
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     群文件预览：文件编号在群编号之前
        /// </summary>
        [Command(CommandCode.CreateGroupFilePreviewArg, Access.Login)]
        [Command(CommandCode.GetGroupFilePreviewArg, Access.Login)]
        private ErrorCode GroupFilePreview(Call call)
        {
            BinaryReader reader = call.Reader;
            long fileID = reader.ReadInt64();
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                if (!m_GroupFiles.Exists(f => f.GroupID == group.ID && f.FileID == fileID)) return ErrorCode.文件不存在;
                KeyValuePair<ushort, byte[]> preview;
                if (call.Command == CommandCode.CreateGroupFilePreviewArg)
                {
                    ushort length = reader.ReadUInt16();
                    m_GroupFilePreviews[fileID] = new KeyValuePair<ushort, byte[]>(length, reader.ReadBytes(Function.GetAesDataLength(length)));
                }
                else if (m_GroupFilePreviews.TryGetValue(fileID, out preview))
                {
                    call.Writer.Write(preview.Key);
                    call.Writer.Write(preview.Value);
                }
                else return ErrorCode.NonContent;
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     在群的数据服务器上新建分片，撤销事务时删去，提交时计入群的已用空间
        /// </summary>
        [Command(CommandCode.CreateGroupFile, Access.Login, Server = DataServer)]
        private ErrorCode CreateGroupFile(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                long serverID = reader.ReadInt64();
                long length = reader.ReadInt64();
                Transaction transaction = FindTransaction(call, reader.ReadInt64());
                if (!Verified(call)) return ErrorCode.NotLogged;
                DataStore store = Store(call);
                if (transaction == null || length < 0 || !group.Servers.Exists(s => s.ServerID == serverID && s.ServerTypeID == store.TypeID)) return ErrorCode.InvalidParameters;
                DataPart part = new DataPart { Handle = NextID(), ServerID = serverID, GroupID = group.ID, User = member.User, Data = new byte[length] };
                store.Parts.Add(part.Handle, part);
                transaction.Undo.Add(() => store.Parts.Remove(part.Handle));
                transaction.Commit.Add(() => group.UsedSpace += length);
                call.Writer.Write(part.Handle);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.OpenGroupFile, Access.Login, Server = DataServer)]
        private ErrorCode OpenGroupFile(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                DataPart part = FindGroupPart(call, group, reader.ReadInt64(), reader.ReadInt64(), reader.ReadInt64());
                if (!Verified(call)) return ErrorCode.NotLogged;
                if (part == null) return ErrorCode.文件不存在;
                call.Writer.Write((long)part.Data.Length);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     上传者写入自己的分片：请求数据（可达数 MB）在全局锁之外读完
        /// </summary>
        [Command(CommandCode.WriteGroupFile, Access.Login, Server = DataServer)]
        private ErrorCode WriteGroupFile(Call call)
        {
            BinaryReader reader = Unlocked(() => call.Reader);
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                return WritePart(call, FindGroupPart(call, group, reader.ReadInt64(), member.User.ID, reader.ReadInt64()), reader);
            });
        }

        [Command(CommandCode.ReadGroupFile, Access.Login, Server = DataServer)]
        private ErrorCode ReadGroupFile(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                return ReadPart(call, FindGroupPart(call, group, reader.ReadInt64(), reader.ReadInt64(), reader.ReadInt64()), reader);
            });
        }

        /// <summary>
        ///     删除分片，提交事务时生效并从群的已用空间中减去
        /// </summary>
        [Command(CommandCode.DeleteGroupFile, Access.Login, Server = DataServer)]
        private ErrorCode DeleteGroupFile(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                long serverID = reader.ReadInt64();
                long userID = reader.ReadInt64();
                DataPart part = FindGroupPart(call, group, serverID, userID, reader.ReadInt64());
                Transaction transaction = FindTransaction(call, reader.ReadInt64());
                if (!Verified(call)) return ErrorCode.NotLogged;
                if (part == null) return ErrorCode.文件不存在;
                if (!CanDelete(member, userID)) return ErrorCode.无编辑权限;
                if (transaction == null) return ErrorCode.InvalidParameters;
                DataStore store = Store(call);
                transaction.Commit.Add(() =>
                {
                    if (store.Parts.Remove(part.Handle)) group.UsedSpace -= part.Data.Length;
                });
                return ErrorCode.Success;
            });
        }
    }
}
