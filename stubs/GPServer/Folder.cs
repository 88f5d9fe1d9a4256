// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：用户的文件夹，名称为客户端加密后的数据。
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
        [Command(CommandCode.GetFolderInfoListArg, Access.Login)]
        private ErrorCode GetFolderInfoList(Call call)
        {
            BinaryReader reader = call.Reader;
            string nameSpace = Call.ReadString(reader);
            long parentID = reader.ReadInt64();
            List<EncryptedFolderInfo> list = call.Session.User.Folders(nameSpace).FindAll(f => f.ParentFolderID == parentID);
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
    }
}
