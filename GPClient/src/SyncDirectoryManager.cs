/*
 * Keeps a local folder and a remote folder tree in step in both directions. Setting SyncPath to an
 * existing directory starts a FileSystemWatcher and queues a background pass. That pass first
 * creates missing remote folders and requests uploads of local files absent remotely, then creates
 * missing local folders and requests downloads of remote files absent locally. Watcher events map
 * a path under SyncPath to the matching remote item by walking folder names from the client's
 * SyncDirectory. The actual transfers, deletes and renames are left to subscribers of the four
 * events, which may be raised from pool and watcher threads at once.
 */
using System;
using System.Threading;
using System.IO;
using GPClientCommon;
using GPCommon;
using GPProtocol;
using GPClient.Entity;
using System.Diagnostics;

namespace GPClient
{
    /// <summary>
    /// 同步目录管理
    /// </summary>
    public sealed class SyncDirectoryManager : ClientFolderInfo
    {
        private ClienManager m_Client = null;
        private string m_SyncPath = null;
        
        private FileSystemWatcher m_Watcher;
        /// <summary>
        /// The watcher is configured here but stays disabled until SyncPath is given an existing
        /// directory, because no Path is set before then.
        /// </summary>
        internal SyncDirectoryManager(ClienManager client, ClientFolderInfo folder, string name, long id)
            : base(client)
        {
            m_Client = client;
            Folder = folder;
            Name = name;
            ID = id;
            m_Watcher = new FileSystemWatcher();
            m_Watcher.Filter = "*.*";
            // Size, write-time and creation-time changes arrive as Changed events, which are
            // treated as creations further down.
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            m_Watcher.IncludeSubdirectories = true;
            m_Watcher.Changed += Watcher_Changed;
            m_Watcher.Created += Watcher_Created;
            m_Watcher.Deleted += Watcher_Deleted;
            m_Watcher.Renamed += Watcher_Renamed;
        }
        /// <summary>
        /// 获取或设置同步路径
        /// </summary>
        public string SyncPath
        {
            get { return m_SyncPath; }
            set
            {
                // A path that does not exist only stops the watcher; the previous SyncPath value
                // is kept and no resync is started.
                if (Directory.Exists(value))
                {
                    m_SyncPath = value;
                    m_Watcher.Path = m_SyncPath;
                    // The resync runs on a pool thread, so watching is switched on before the
                    // initial pass finishes and events may overlap it.
                    ResetSyncList();
                    m_Watcher.EnableRaisingEvents = true;
                }
                else
                {
                    m_Watcher.EnableRaisingEvents = false;
                }
            }
        }
        /// <summary>
        /// 重置同步目录
        /// </summary>
        private void ResetSyncList()
        {
            // The upload pass runs before the download pass. Files it sends still exist on disk,
            // so the download pass, which only fetches files missing locally, skips them.
            ThreadPool.QueueUserWorkItem((args) =>
                {
                    ClientFolderInfo remoteFolder = m_Client.SyncDirectory;
                    CreateSubFolderAndUploadFiles(remoteFolder, SyncPath);
                    CreateSubFolderAndDownloadFiles(remoteFolder, SyncPath);
                }
            );
        }
        /// <summary>
        /// 在目录下创建子文件夹和上传文件
        /// </summary>
        /// <param name="folder"></param>
        private void CreateSubFolderAndUploadFiles(ClientFolderInfo folder, string path)
        {
            // Remote listings are refreshed before each comparison, and names are matched with
            // case-sensitive ==.
            folder.UpdateFolderList();
            DirectoryInfo[] dirs = new DirectoryInfo(path).GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                bool handled = false;
                ClientFolderInfo subFolder = null;

                if (folder.FolderList != null)
                {
                    foreach (ClientFolderInfo f in folder.FolderList)
                    {
                        if (dir.Name == f.Name)
                        {
                            subFolder = f;
                            handled = true;
                            break;
                        }
                    }
                }
                if (!handled)
                {
                    Debugger.Log(1, "", "创建文件夹,=" + dir.Name + "\r\n");
                    // subFolder receives the new remote folder, and the recursion continues into it.
                    m_Client.RootDirectory.CreateFolder(dir.Name, folder, out subFolder);
                }
                // The recursion is depth-first: each local subdirectory is fully processed before
                // the files of the current folder are compared.
                CreateSubFolderAndUploadFiles(subFolder, System.IO.Path.Combine(path, dir.Name));
            }
            folder.UpdateFileList();
            FileInfo[] files = new DirectoryInfo(path).GetFiles();
            foreach (FileInfo file in files)
            {
                bool handled = false;
                if (folder.FileList != null)
                {
                    foreach (ClientFileInfo f in folder.FileList)
                    {
                        // Files match by name only, so a local file whose name already exists
                        // remotely is not uploaded even if its contents differ.
                        if (file.Name == f.Name)
                        {
                            handled = true;
                        }
                    }
                }
                if (!handled)
                {
                    Debugger.Log(1, "", "同步上传,file=" + file + ",folder=" + folder.Name + "\r\n");
                    // Without subscribers nothing is uploaded; the missing file is only logged.
                    if (SyncUpload != null)
                    {
                        SyncUpload(file.FullName, folder);
                    }
                }
            }
        }
        /// <summary>
        /// 在目录下创建子文件夹和下载文件
        /// </summary>
        /// <param name="folder"></param>
        private void CreateSubFolderAndDownloadFiles(ClientFolderInfo folder, string path)
        {
            folder.UpdateFolderList();
            if (folder.FolderList != null)
            {
                foreach (ClientFolderInfo f in folder.FolderList)
                {
                    string localFolder = System.IO.Path.Combine(path, f.Name);
                    // Remote names that resolve outside path are skipped. For path C:\Sync, the
                    // name ..\x gives C:\x, which fails the check. A rooted name pointing
                    // elsewhere is returned unchanged by Path.Combine and fails likewise.
                    if (!IsWithinDirectory(path, localFolder))
                    {
                        continue;
                    }
                    if (!Directory.Exists(localFolder))
                    {
                        Directory.CreateDirectory(localFolder);
                    }
                    CreateSubFolderAndDownloadFiles(f, localFolder);
                }
            }
            folder.UpdateFileList();
            if (folder.FileList != null)
            {
                foreach (ClientFileInfo file in folder.FileList)
                {
                    string localFile = System.IO.Path.Combine(path, file.Name);
                    if (!IsWithinDirectory(path, localFile))
                    {
                        continue;
                    }
                    // Existing local files are left as they are, whatever their size or date.
                    if (!File.Exists(localFile))
                    {
                        if (SyncDownload != null)
                        {
                            SyncDownload(file, localFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录之下
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string target)
        {
            // Trailing separators are normalised and exactly one is appended, so C:\Sync2\a is not
            // taken as being inside C:\Sync. The prefix comparison ignores case.
            string root = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                Debugger.Log(1, "", "Renamed="+ e.OldFullPath + "->" + e.FullPath + "\r\n");
                // The old path is looked up because the remote side still carries the old name.
                // Substring leaves a leading separator, as in \a\b.txt, which the split in
                // GetDirItemByPath drops. File.Exists tests the new path because the old one no
                // longer exists.
                string localPath = e.OldFullPath.Substring(SyncPath.Length);
                DirectoryItem dir = GetDirItemByPath(File.Exists(e.FullPath), localPath);

                if (SyncRename != null)
                {
                    SyncRename(e.OldFullPath, e.FullPath, dir);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or in a handler is logged and swallowed, so it does
                // not escape the watcher callback.
                Debugger.Log(1, "", ex.ToString());
            }
        }
        /// <summary>
        /// 根据本地路径获取目录信息
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private DirectoryItem GetDirItemByPath(bool isFile, string path)
        {
            // Example: \a\b.txt with isFile true splits to [a, b.txt], so count is 1. Folder a is
            // located under SyncDirectory, and b.txt is then looked up in its file list.
            string[] dirs = path.Split(new char[] { '\\', System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            int count = dirs.Length - (isFile ? 1 : 0);
            ClientFolderInfo folder = m_Client.SyncDirectory;
            for (int i = 0; i < count; i++)
            {
                folder.UpdateFolderList();
                bool handled = false;
                if (folder.FolderList != null)
                {
                    foreach (ClientFolderInfo f in folder.FolderList)
                    {
                        if (f.Name == dirs[i])
                        {
                            folder = f;
                            handled = true;
                            break;
                        }
                    }
                }
                // Any missing segment makes the whole lookup return null.
                if (!handled)
                {
                    return null;
                }
            }
            if (isFile)
            {
                folder.UpdateFileList();
                if (folder.FileList != null)
                {
                    foreach (ClientFileInfo f in folder.FileList)
                    {
                        if (f.Name == dirs[dirs.Length - 1])
                        {
                            return f;
                        }
                    }
                }
            }
            else
            {
                // For a folder lookup with no segments, this is SyncDirectory itself.
                return folder;
            }
            return null;
        }
        void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            Debugger.Log(1, "", "Deleted=" + e.FullPath+"\r\n");
            string localPath = e.FullPath.Substring(SyncPath.Length);
            // After a deletion the path usually exists as neither a file nor a folder, so the last
            // branch tries a file lookup first and then a folder lookup.
            bool isFile = File.Exists(e.FullPath);
            bool isDir = Directory.Exists(e.FullPath);
            DirectoryItem dir = null;
            if (isFile)
            {
                dir = GetDirItemByPath(true, localPath);
            }
            else if(isDir)
            {
                dir = GetDirItemByPath(false, localPath);
            }
            else
            {
                dir = GetDirItemByPath(true, localPath);
                if (dir == null)
                {
                    dir = GetDirItemByPath(false, localPath);
                }
            }
            if (SyncDelete != null)
            {
                // dir is null when nothing matched remotely, and subscribers receive that null.
                SyncDelete(e.FullPath, dir);
            }
        }

        void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            Debugger.Log(1, "", "Created=" + e.FullPath + "\r\n");
            bool isFile = File.Exists(e.FullPath);
            // Only when this parent lookup yields null does the block below create remote folders
            // and request an upload.
            DirectoryItem parent = GetDirItemByPath(false, System.IO.Path.GetDirectoryName(e.FullPath));
            if (parent == null)
            {
                // This is the same walk as GetDirItemByPath, except that a missing segment is
                // created remotely. CreateFolder's out argument replaces folder, so the next
                // segment is searched inside the new folder.
                string[] dirs = e.FullPath.Substring(SyncPath.Length).Split(new char[] { '\\', System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                // For a created directory the last segment is kept, so the directory itself is
                // made remotely and nothing is uploaded.
                int count = dirs.Length - (isFile ? 1 : 0);
                ClientFolderInfo folder = m_Client.SyncDirectory;
                for (int i = 0; i < count; i++)
                {
                    folder.UpdateFolderList();
                    bool handled = false;
                    if (folder.FolderList != null)
                    {
                        foreach (ClientFolderInfo f in folder.FolderList)
                        {
                            if (f.Name == dirs[i])
                            {
                                folder = f;
                                handled = true;
                                break;
                            }
                        }
                    }
                    if (!handled)
                    {
                        Debugger.Log(1, "", "创建文件夹,=" + dirs[i] + "\r\n");
                        m_Client.RootDirectory.CreateFolder(dirs[i], folder, out folder);
                    }
                }
                if (isFile)
                {
                    Debugger.Log(1, "", "同步上传,file=" + e.FullPath+",folder="+folder.Name + "\r\n");
                    if (SyncUpload != null)
                    {
                        SyncUpload(e.FullPath, folder);
                    }
                }
            }
            
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Debugger.Log(1, "", "Changed="+e.FullPath+"\r\n");
            // A change is handled exactly like a creation, so a modified file goes through the
            // same folder creation and upload path.
            Watcher_Created(sender, e);
        }

        /// <summary>
        /// These events are raised from the background resync and from watcher callbacks, so
        /// handlers must cope with concurrent calls.
        /// </summary>
        public event SyncDownloadEventHandler SyncDownload;
        public event SyncUploadEventHandler SyncUpload;
        public event SyncDeleteEventHandler SyncDelete;
        public event SyncRenameEventHandler SyncRename;
    }
}
