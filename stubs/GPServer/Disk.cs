// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户的文件信息和文件预览，文件名和数据
// （长度、分片的随机因子、各数据服务器上的句柄）为客户端加密后的数据。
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
        private readonly Dictionary<string, List<EncryptedFileInfo>> m_Files = new Dictionary<string, List<EncryptedFileInfo>>();
        private readonly Dictionary<long, KeyValuePair<ushort, byte[]>> m_Previews = new Dictionary<long, KeyValuePair<ushort, byte[]>>();

        /// <summary>
        ///     各存储空间的文件
        /// </summary>
        public List<EncryptedFileInfo> Files(string nameSpace)
        {
            List<EncryptedFileInfo> files;
            if (!m_Files.TryGetValue(nameSpace, out files)) m_Files[nameSpace] = files = new List<EncryptedFileInfo>();
            return files;
        }

        /// <summary>
        ///     文件预览：文件编号对应明文长度和加密数据
        /// </summary>
        public Dictionary<long, KeyValuePair<ushort, byte[]>> Previews
        {
            get { return m_Previews; }
        }
    }

    public partial class Server
    {
        private static void ReadName(BinaryReader reader, EncryptedFileInfo file)
        {
            file.EncryptedFileNameLength = reader.ReadByte();
            file.EncryptedFileName = reader.ReadBytes(Function.GetAesDataLength(file.EncryptedFileNameLength));
        }

        private static void WriteFileInfo(Call call, EncryptedFileInfo file)
        {
            call.Writer.Write(file.FileID);
            call.Writer.Write(Function.LocalToUtcDateTime(file.CreationTime));
            call.Writer.Write(file.FolderID);
            call.Writer.Write(file.EncryptedFileNameLength);
            call.Writer.Write(file.EncryptedFileName);
            call.Writer.Write(file.EncryptedDataLength);
            call.Writer.Write(file.EncryptedData);
        }

        /// <summary>
        ///     读出 存储空间 | 文件编号（GetFileInfo 等先文件编号后存储空间），取该用户的文件
        /// </summary>
        private static EncryptedFileInfo ReadFile(Call call, bool idFirst, out string nameSpace)
        {
            long fileID = idFirst ? call.Reader.ReadInt64() : 0;
            nameSpace = Call.ReadString(call.Reader);
            if (!idFirst) fileID = call.Reader.ReadInt64();
            return call.Session.User.Files(nameSpace).Find(f => f.FileID == fileID);
        }

        /// <summary>
        ///     新建文件信息，提交事务时才加入文件夹
        /// </summary>
        [Command(CommandCode.CreateFileInfoArg, Access.Login)]
        private ErrorCode CreateFileInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            string nameSpace = Call.ReadString(reader);
            EncryptedFileInfo file = new EncryptedFileInfo { FileID = NextID(), CreationTime = DateTime.Now, FolderID = reader.ReadInt64() };
            ReadName(reader, file);
            file.EncryptedDataLength = reader.ReadUInt16();
            file.EncryptedData = reader.ReadBytes(Function.GetAesDataLength(file.EncryptedDataLength));
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            User user = call.Session.User;
            if (!FolderExists(user.Folders(nameSpace), file.FolderID)) return ErrorCode.文件夹不存在;
            if (transaction == null) return ErrorCode.InvalidParameters;
            transaction.Done(() => { });
            transaction.Commit.Add(() => user.Files(nameSpace).Add(file));
            call.Writer.Write(file.FileID);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     文件夹中的文件，sub 时含各层子文件夹中的
        /// </summary>
        [Command(CommandCode.GetFileInfoListArg, Access.Login)]
        private ErrorCode GetFileInfoList(Call call)
        {
            BinaryReader reader = call.Reader;
            string nameSpace = Call.ReadString(reader);
            long folderID = reader.ReadInt64();
            List<long> folderIDs = new List<long> { folderID };
            if (reader.ReadBoolean()) folderIDs.AddRange(SubFolders(call.Session.User.Folders(nameSpace), folderID).ConvertAll(f => f.FolderID));
            List<EncryptedFileInfo> list = call.Session.User.Files(nameSpace).FindAll(f => folderIDs.Contains(f.FolderID));
            call.Writer.Write((long)list.Count);
            foreach (EncryptedFileInfo file in list) WriteFileInfo(call, file);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetFileInfoArg, Access.Login)]
        private ErrorCode GetFileInfo(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, true, out nameSpace);
            if (file == null) return ErrorCode.文件不存在;
            WriteFileInfo(call, file);
            return ErrorCode.Success;
        }

        [Command(CommandCode.RenameFileArg, Access.Login)]
        private ErrorCode RenameFile(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, false, out nameSpace);
            if (file == null) return ErrorCode.文件不存在;
            ReadName(call.Reader, file);
            return ErrorCode.Success;
        }

        [Command(CommandCode.MoveFileArg, Access.Login)]
        private ErrorCode MoveFile(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, false, out nameSpace);
            long folderID = call.Reader.ReadInt64();
            if (file == null) return ErrorCode.文件不存在;
            if (!FolderExists(call.Session.User.Folders(nameSpace), folderID)) return ErrorCode.文件夹不存在;
            file.FolderID = folderID;
            ReadName(call.Reader, file);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     删除文件信息和预览，提交事务时生效
        /// </summary>
        [Command(CommandCode.DeleteFileInfoArg, Access.Login)]
        private ErrorCode DeleteFileInfo(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, false, out nameSpace);
            Transaction transaction = FindTransaction(call, call.Reader.ReadInt64());
            if (file == null) return ErrorCode.文件不存在;
            if (transaction == null) return ErrorCode.InvalidParameters;
            User user = call.Session.User;
            transaction.Done(() => { });
            transaction.Commit.Add(() =>
            {
                user.Files(nameSpace).Remove(file);
                user.Previews.Remove(file.FileID);
            });
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateFilePreviewArg, Access.Login)]
        private ErrorCode CreateFilePreview(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, true, out nameSpace);
            ushort length = call.Reader.ReadUInt16();
            byte[] data = call.Reader.ReadBytes(Function.GetAesDataLength(length));
            if (file == null) return ErrorCode.文件不存在;
            call.Session.User.Previews[file.FileID] = new KeyValuePair<ushort, byte[]>(length, data);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetFilePreviewArg, Access.Login)]
        private ErrorCode GetFilePreview(Call call)
        {
            string nameSpace;
            EncryptedFileInfo file = ReadFile(call, true, out nameSpace);
            KeyValuePair<ushort, byte[]> preview;
            if (file == null) return ErrorCode.文件不存在;
            if (!call.Session.User.Previews.TryGetValue(file.FileID, out preview)) return ErrorCode.NonContent;
            call.Writer.Write(preview.Key);
            call.Writer.Write(preview.Value);
            return ErrorCode.Success;
        }
    }
}
