// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户的文件夹，名称为客户端加密后的数据。
using System;
using System.Collections.Generic;
using System.IO;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    public partial class User
    {
        private readonly Dictionary<string, List<EncryptedFolderInfo>> m_Folders = new Dictionary<string, List<EncryptedFolderInfo>>();

        /// <summary>
        ///     各存储空间的文件夹
        /// </summary>
        public List<EncryptedFolderInfo> Folders(string nameSpace)
        {
            List<EncryptedFolderInfo> folders;
            if (!m_Folders.TryGetValue(nameSpace, out folders)) m_Folders[nameSpace] = folders = new List<EncryptedFolderInfo>();
            return folders;
        }
    }

    public partial class Server
    {
        /// <summary>
        ///     根文件夹 0 和同步文件夹 -2 总是存在
        /// </summary>
        private static bool FolderExists(List<EncryptedFolderInfo> folders, long folderID)
        {
            return folderID == 0 || folderID == -2 || folders.Exists(f => f.FolderID == folderID);
        }

        /// <summary>
        ///     文件夹下各层的子文件夹
        /// </summary>
        private static List<EncryptedFolderInfo> SubFolders(List<EncryptedFolderInfo> folders, long folderID)
        {
            List<EncryptedFolderInfo> tree = folders.FindAll(f => f.ParentFolderID == folderID);
            for (int i = 0; i < tree.Count; i++) tree.AddRange(folders.FindAll(f => f.ParentFolderID == tree[i].FolderID));
            return tree;
        }

        /// <summary>
        ///     子文件夹列表，sub 时含各层的子文件夹
        /// </summary>
        [Command(CommandCode.GetFolderInfoListArg, Access.Login)]
        private ErrorCode GetFolderInfoList(Call call)
        {
            BinaryReader reader = call.Reader;
            List<EncryptedFolderInfo> folders = call.Session.User.Folders(Call.ReadString(reader));
            long parentID = reader.ReadInt64();
            List<EncryptedFolderInfo> list = reader.ReadBoolean() ? SubFolders(folders, parentID) : folders.FindAll(f => f.ParentFolderID == parentID);
            call.Writer.Write((long)list.Count);
            foreach (EncryptedFolderInfo folder in list)
            {
                call.Writer.Write(folder.FolderID);
                call.Writer.Write(Function.LocalToUtcDateTime(folder.CreationTime));
                call.Writer.Write(folder.ParentFolderID);
                call.Writer.Write(folder.EncryptedFolderNameLength);
                call.Writer.Write(folder.EncryptedFolderName);
            }
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateFolderInfoArg, Access.Login)]
        private ErrorCode CreateFolderInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            List<EncryptedFolderInfo> folders = call.Session.User.Folders(Call.ReadString(reader));
            EncryptedFolderInfo folder = new EncryptedFolderInfo { FolderID = NextID(), CreationTime = DateTime.Now, ParentFolderID = reader.ReadInt64() };
            ReadName(reader, folder);
            if (!FolderExists(folders, folder.ParentFolderID)) return ErrorCode.文件夹不存在;
            folders.Add(folder);
            call.Writer.Write(folder.FolderID);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     读出 存储空间 | 文件夹编号，取该用户的文件夹
        /// </summary>
        private static EncryptedFolderInfo ReadFolder(Call call, out List<EncryptedFolderInfo> folders)
        {
            folders = call.Session.User.Folders(Call.ReadString(call.Reader));
            long folderID = call.Reader.ReadInt64();
            return folders.Find(f => f.FolderID == folderID);
        }

        private static void ReadName(BinaryReader reader, EncryptedFolderInfo folder)
        {
            folder.EncryptedFolderNameLength = reader.ReadByte();
            folder.EncryptedFolderName = reader.ReadBytes(Function.GetAesDataLength(folder.EncryptedFolderNameLength));
        }

        [Command(CommandCode.RenameFolderArg, Access.Login)]
        private ErrorCode RenameFolder(Call call)
        {
            List<EncryptedFolderInfo> folders;
            EncryptedFolderInfo folder = ReadFolder(call, out folders);
            if (folder == null) return ErrorCode.文件夹不存在;
            ReadName(call.Reader, folder);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     移到另一文件夹并改名，不能移到自己或自己的子文件夹下
        /// </summary>
        [Command(CommandCode.MoveFolderArg, Access.Login)]
        private ErrorCode MoveFolder(Call call)
        {
            List<EncryptedFolderInfo> folders;
            EncryptedFolderInfo folder = ReadFolder(call, out folders);
            long targetID = call.Reader.ReadInt64();
            if (folder == null || !FolderExists(folders, targetID)) return ErrorCode.文件夹不存在;
            if (targetID == folder.FolderID || SubFolders(folders, folder.FolderID).Exists(f => f.FolderID == targetID)) return ErrorCode.InvalidParameters;
            folder.ParentFolderID = targetID;
            ReadName(call.Reader, folder);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     删除文件夹及其各层子文件夹，提交事务时生效（客户端在同一事务中随后列出并删除其中的文件）
        /// </summary>
        [Command(CommandCode.DeleteFolderInfoArg, Access.Login)]
        private ErrorCode DeleteFolderInfo(Call call)
        {
            List<EncryptedFolderInfo> folders;
            EncryptedFolderInfo folder = ReadFolder(call, out folders);
            Transaction transaction = FindTransaction(call, call.Reader.ReadInt64());
            if (folder == null) return ErrorCode.文件夹不存在;
            if (transaction == null) return ErrorCode.InvalidParameters;
            transaction.Done(() => { });
            transaction.Commit.Add(() =>
            {
                foreach (EncryptedFolderInfo sub in SubFolders(folders, folder.FolderID)) folders.Remove(sub);
                folders.Remove(folder);
            });
            return ErrorCode.Success;
        }
    }
}
