/*
 * Represents a folder on the server whose file and subfolder lists are fetched on demand through
 * the shared ClienManager and decrypted with its AES data key. Each Update method fetches
 * encrypted entries, builds a whole new list outside the lock and then swaps it in under
 * lock(this), so a reader sees either the old list or the new one. Child folders created here
 * share the same manager, point back to this folder, and start with their own lists unloaded. Add
 * and Remove change only lists that are already loaded, so null keeps meaning "never fetched".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GPProtocol;
using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     服务器上的文件夹，文件和子文件夹列表在 Update 后才有值
    /// </summary>
    public class ClientFolderInfo : DirectoryItem
    {
        private readonly ClienManager m_Client;
        private List<ClientFileInfo> m_FileList;
        private List<ClientFolderInfo> m_FolderList;

        internal ClientFolderInfo(ClienManager client)
        {
            m_Client = client;
        }

        public override string TypeName
        {
            get { return "文件夹"; }
        }

        public override long Length { get; set; }

        /// <summary>
        ///     文件列表，未加载时为 null
        /// </summary>
        public ClientFileInfo[] FileList
        {
            // Returns a copy, so callers can iterate it while Add, Remove or an Update changes the
            // list underneath.
            get { lock (this) return m_FileList == null ? null : m_FileList.ToArray(); }
        }

        /// <summary>
        ///     子文件夹列表，未加载时为 null
        /// </summary>
        public ClientFolderInfo[] FolderList
        {
            get { lock (this) return m_FolderList == null ? null : m_FolderList.ToArray(); }
        }

        /// <summary>
        ///     从服务器重新加载文件列表
        /// </summary>
        public ErrorCode UpdateFileList()
        {
            EncryptedFileInfo[] infos;
            ErrorCode error = m_Client.GetFileInfoList("WP", ID, false, out infos);
            // On failure the previous list, or null, is left as it was.
            if (error != ErrorCode.Success) return error;

            List<ClientFileInfo> list = new List<ClientFileInfo>();
            foreach (EncryptedFileInfo info in infos) list.Add(DecryptFileInfo(info));
            lock (this) m_FileList = list;
            return error;
        }

        /// <summary>
        ///     从服务器重新加载子文件夹列表
        /// </summary>
        public ErrorCode UpdateFolderList()
        {
            EncryptedFolderInfo[] infos;
            ErrorCode error = m_Client.GetFolderInfoList("WP", ID, false, out infos);
            if (error != ErrorCode.Success) return error;

            List<ClientFolderInfo> list = new List<ClientFolderInfo>();
            foreach (EncryptedFolderInfo info in infos)
            {
                // The folder name is decrypted on its own from its name field; Length is not set
                // here, so it stays 0.
                list.Add(new ClientFolderInfo(m_Client)
                {
                    ID = info.FolderID,
                    Name = Encoding.UTF8.GetString(m_Client.DecryptAesData(info.EncryptedFolderName, info.EncryptedFolderNameLength)),
                    CreationTime = info.CreationTime,
                    Folder = this
                });
            }
            lock (this) m_FolderList = list;
            return error;
        }

        /// <summary>
        ///     解密文件信息：文件名，以及数据中的文件长度、随机因子、密钥和各数据服务器上的句柄
        /// </summary>
        internal ClientFileInfo DecryptFileInfo(EncryptedFileInfo info)
        {
            // The decrypted data is read in this fixed order: an Int64 length, an Int32 seed, one
            // byte giving the key's byte count followed by that many UTF-8 bytes, an Int64 server
            // count, then an Int64 server ID and an Int64 handle for each server. For example, a
            // 16-byte key with two servers takes 8 + 4 + 1 + 16 + 8 + 2 × 16 = 69 bytes.
            byte[] data = m_Client.DecryptAesData(info.EncryptedData, info.EncryptedDataLength);
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            ClientFileInfo file = new ClientFileInfo()
            {
                ID = info.FileID,
                Name = Encoding.UTF8.GetString(m_Client.DecryptAesData(info.EncryptedFileName, info.EncryptedFileNameLength)),
                CreationTime = info.CreationTime,
                Folder = this,
                Length = reader.ReadInt64(),
                Seed = reader.ReadInt32(),
                EncryptionKey = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte()))
            };
            ClientFileServerInfo[] servers = new ClientFileServerInfo[reader.ReadInt64()];
            for (int i = 0; i < servers.Length; i++)
            {
                // The server ID is read before its handle, so these two reads must stay in this
                // order.
                ClientServerInfo server = m_Client.GetDataClientServerInfoByID(reader.ReadInt64());
                servers[i] = new ClientFileServerInfo(server, reader.ReadInt64());
            }
            file.ServerInfoList = servers;
            return file;
        }

        /// <summary>
        ///     文件列表已加载时加入文件
        /// </summary>
        public void AddFile(ClientFileInfo file)
        {
            // Before UpdateFileList has succeeded this does nothing, so the file shows up only
            // after the next fetch.
            lock (this) if (m_FileList != null) m_FileList.Add(file);
        }

        public void RemoveFile(ClientFileInfo file)
        {
            lock (this) if (m_FileList != null) m_FileList.Remove(file);
        }

        /// <summary>
        ///     子文件夹列表已加载时加入文件夹
        /// </summary>
        public void AddFolder(ClientFolderInfo folder)
        {
            lock (this) if (m_FolderList != null) m_FolderList.Add(folder);
        }

        public void RemoveFolder(ClientFolderInfo folder)
        {
            lock (this) if (m_FolderList != null) m_FolderList.Remove(folder);
        }
    }
}
