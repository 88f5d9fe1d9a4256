/*
 * A base view model for the client's views. It runs a view's load work once on a pool thread and
 * shows user and network state to WPF through static properties. It ends the process on two server
 * error codes and keeps the local sync folder and the cloud sync folder in step. Setting SyncPath
 * wires the four sync events to this instance; downloads and uploads then meet in two static key
 * lists guarded by one lock. A download records path-plus-length so that the change events it
 * causes are not uploaded back, and an upload records path-plus-MD5 so that unchanged content is
 * not sent twice.
 */
using GPClient;
using GPClient.Entity;
using GPProtocol;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.ViewModelUC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// Derived view models override OnLoad, OnUnLoaded and OnCloseEvent; the constructor binds
    /// these hooks to LoadCommand, UnLoadedCommand and CloseCommand.
    /// </summary>
    public class CustomViewModel : ViewModelBase
    {
        public event CloseEventHandle CloseEvent;

        public event GetDataFinishEventHandle GetDataFinishEvent;

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no
                // PropertyChanged.
                if (isLoading != value)
                {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }
        /// <summary>
        /// Static and true at start; WPF binds to a static property through a static event named
        /// StaticPropertyChanged, which is why the setter goes through NotifyStaticPropertyChanged
        /// and not RaisePropertyChanged.
        /// </summary>
        private static bool networkState = true;
        public static bool NetworkState
        {
            get { return networkState; }
            set
            {
                if (networkState != value)
                {
                    networkState = value;
                    NotifyStaticPropertyChanged("NetworkState");
                }
            }
        }


        public RelayCommand LoadCommand { get; private set; }

        public RelayCommand CloseCommand { get; private set; }
        public RelayCommand UnLoadedCommand { get; private set; }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Unlike IsLoading, this raises PropertyChanged on every set, even when the text
                // is unchanged.
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        private string _syncPath;

        /// <summary>
        /// Set by the load worker only after OnLoad returns without throwing; while it is false,
        /// each run of LoadCommand queues OnLoad again, so a failed load is retried on the next
        /// run.
        /// </summary>
        protected bool hasData = false;

        public CustomViewModel()
        {
            // SelfInfo is static, so each new view model resets it for all instances and raises
            // its static notification.
            SelfInfo = ServerHelper.CurrentUser;
            LoadCommand = new RelayCommand(() =>
            {
                if (!hasData)
                {
                    // OnLoad runs on a pool thread, so an override must marshal any change to UI
                    // objects to the dispatcher itself.
                    ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        // lockObj belongs to this instance, so two loads queued for one view model
                        // run OnLoad one after the other, not at the same time.
                        lock (lockObj)
                        {
                            try
                            {

                                OnLoad();
                                hasData = true;
                            }
                            catch (Exception ex)
                            {
                                // The dialog and the IsLoading binding belong to the UI thread, so
                                // the failure is reported there; hasData stays false.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ShowHelper.MessageBoxDialog("提示：", "获取数据失败\n" + ex.StackTrace, MsgBoxBtn.Ok, false, false);
                                    Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                                    IsLoading = false;
                                }));
                            }
                        }
                    });
                }
            });
            UnLoadedCommand = new RelayCommand(OnUnLoaded);
            // CloseCommand runs only the OnCloseEvent hook; CloseEvent itself is raised only
            // through OnClose.
            CloseCommand = new RelayCommand(OnCloseEvent);
            // The handler is static and is removed before it is added, so the shared ClientManager
            // holds it once and keeps no view model instance reachable.
            ServerHelper.ClientManager.CommandResultEvent -= new CommandResultSubscription(ClientManager_CommandResultEvent);
            ServerHelper.ClientManager.CommandResultEvent += new CommandResultSubscription(ClientManager_CommandResultEvent);
        }



        /// <summary>
        /// Two codes act: 登录设备被强迫下线 and 用户断开连接_网盘无连接 both save the configuration, show a dialog on
        /// the UI thread and end the process with Exit(0). Every other listed code, and default,
        /// only breaks.
        /// </summary>
        private static void ClientManager_CommandResultEvent(object sender, CommandCode cmd, ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.执行成功:
                    break;
                case ErrorCode.文件夹已分享:
                    break;
                case ErrorCode.自动转移添加时出错:
                    break;
                case ErrorCode.下载链接创建成功:
                    break;
                case ErrorCode.登录设备与客户端IP地址不同:
                    break;
                case ErrorCode.系统文件夹不能重命名:
                    break;
                case ErrorCode.文件正在被编辑:
                    break;
                case ErrorCode.文件正在被删除:
                    break;
                case ErrorCode.用户断开连接:
                    break;
                case ErrorCode.存在同名文件:
                    break;
                case ErrorCode.应用程序内部异常:
                    break;
                case ErrorCode.文件已经存在:
                    break;
                case ErrorCode.文件不存在:
                    break;
                case ErrorCode.文件夹不存在:
                    break;
                case ErrorCode.文件已经上载:
                    break;
                case ErrorCode.压缩文件失败:
                    break;
                case ErrorCode.创建任务失败:
                    break;
                case ErrorCode.登录设备被强迫下线:
                    ServerHelper.SaveConfig();
                    // Invoke blocks this thread until the delegate, dialog and Exit included, has
                    // run on the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowHelper.MessageBoxDialog("提示：", "非常抱歉！您的账号已在另一电脑登录,您已被强迫下线", MsgBoxBtn.Ok, false, false);
                        Environment.Exit(0);
                    }));
                    break;
                case ErrorCode.网盘已经启动自动上传功能:
                    break;
                case ErrorCode.网盘已经关闭自动上传功能:
                    break;
                case ErrorCode.文件不是压缩文件:
                    break;
                case ErrorCode.自动转移超过50文件数目:
                    break;
                case ErrorCode.话题不存在:
                    break;
                case ErrorCode.所建话题名已经存在:
                    break;
                case ErrorCode.服务器主目录不存在:
                    break;
                case ErrorCode.请求的视频格式已经转码:
                    break;
                case ErrorCode.话题标题重复:
                    break;
                case ErrorCode.文件夹已经上载:
                    break;
                case ErrorCode.登录客户端版本不兼容:
                    break;
                case ErrorCode.文件大小超过最大尺寸:
                    break;
                case ErrorCode.已经是最小同步在线状态:
                    break;
                case ErrorCode.文件任务被取消:
                    break;
                case ErrorCode.文件任务被暂停:
                    break;
                case ErrorCode.请求转码视频格式不支持:
                    break;
                case ErrorCode.文件或文件夹不存在:
                    break;
                case ErrorCode.探测任务执行失败:
                    break;
                case ErrorCode.命令不受理:
                    break;
                case ErrorCode.文件正在上通过断点续传功能上载:
                    break;
                case ErrorCode.文件夹包含打开的文件:
                    break;
                case ErrorCode.该用户不是该组成员:
                    break;
                case ErrorCode.文件已经存在压缩包里:
                    break;
                case ErrorCode.文件不在压缩包里:
                    break;
                case ErrorCode.远程重置登录密码成功:
                    break;
                case ErrorCode.登录客户端版本未知:
                    break;
                case ErrorCode.文件未共享:
                    break;
                case ErrorCode.文件夹已经被共享:
                    break;
                case ErrorCode.执行失败:
                    break;
                case ErrorCode.名称不符合系统要求:
                    break;
                case ErrorCode.获取文件二进制流时开启压缩文件任务失败:
                    break;
                case ErrorCode.压缩文件成功并自动发送下载命令:
                    break;
                case ErrorCode.该文件是下载压缩文件:
                    break;
                case ErrorCode.已经是最小在线状态:
                    break;
                case ErrorCode.服务器不支持该功能:
                    break;
                case ErrorCode.成功下载头像:
                    break;
                case ErrorCode.分享类型错误:
                    break;
                case ErrorCode.下载类型错误:
                    break;
                case ErrorCode.无上载权限:
                    break;
                case ErrorCode.无下载权限:
                    break;
                case ErrorCode.无编辑权限:
                    break;
                case ErrorCode.无删除权限:
                    break;
                case ErrorCode.由未知错误:
                    break;
                case ErrorCode.读数据库错误:
                    break;
                case ErrorCode.写数据库错误:
                    break;
                case ErrorCode.文件路径不存在:
                    break;
                case ErrorCode.上载流速受限:
                    break;
                case ErrorCode.任务被取消:
                    break;
                case ErrorCode.密码错误:
                    break;
                case ErrorCode.用户不存在:
                    break;
                case ErrorCode.用户断开连接_网盘无连接:
                    {
                        ServerHelper.SaveConfig();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ShowHelper.MessageBoxDialog("提示：", "与服务器中断连接请重新登录", MsgBoxBtn.Ok, false, false);
                        }));
                        // Here Exit(0) runs on the event's own thread, after Invoke has returned.
                        Environment.Exit(0);
                        break;
                    }
                case ErrorCode.文件过大:
                    break;
                case ErrorCode.服务器忙:
                    break;
                case ErrorCode.找不到该用户:
                    break;
                case ErrorCode.管理员限制登录:
                    break;
                case ErrorCode.用户已经登录:
                    break;
                case ErrorCode.操作失败:
                    break;
                case ErrorCode.无效命令:
                    break;
                case ErrorCode.更新路径无效:
                    break;
                case ErrorCode.文件夹不是个空目录不能删除:
                    break;
                case ErrorCode.拷贝文件路径无效:
                    break;
                case ErrorCode.拷贝文件名无效:
                    break;
                case ErrorCode.无此类型分享方式:
                    break;
                case ErrorCode.请求指令非服务端业务协议范围内:
                    break;
                case ErrorCode.空间不足:
                    break;
                case ErrorCode.数据未下载完成:
                    break;
                case ErrorCode.无此分享ID:
                    break;
                case ErrorCode.已经没剩余转移次数:
                    break;
                case ErrorCode.登录用户不存在:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless sender is non-null and CloseEvent has a subscriber; it then runs the
        /// OnCloseEvent hook first and raises CloseEvent with the given sender.
        /// </summary>
        protected void OnClose(object sender)
        {
            if (sender != null && CloseEvent != null)
            {
                OnCloseEvent();
                CloseEvent(sender);
            }
        }

        protected virtual void OnCloseEvent()
        {

        }

        protected virtual void OnUnLoaded()
        {

        }

        object lockObj = new object();
        protected virtual void OnLoad()
        {

        }
        /// <summary>
        /// sender only decides whether the event fires; handlers receive this view model as their
        /// argument.
        /// </summary>
        protected void OnGetDataFinish(object sender)
        {
            if (sender != null && GetDataFinishEvent != null)
            {
                GetDataFinishEvent(this);
            }
        }

        private static GPClient.Entity.ClientUserInfo selfInfo;

        /// <summary>
        /// These lists are static, so every view model instance shares them. They are read and
        /// changed from both pool and dispatcher threads, always under lock (uploadList).
        /// </summary>
        protected static List<string> downloadList = new List<string>();
        /// <summary>
        /// Key formats: an uploadList key is a local path followed by its 32-digit MD5, e.g.
        /// "D:\Sync\a.txt" plus 32 hex digits; a downloadList key is a server path followed by the
        /// file length, e.g. "根目录\同步\a.txt" with length 120 gives "根目录\同步\a.txt120".
        /// </summary>
        protected static List<string> uploadList = new List<string>();

        public static event System.EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        static void NotifyStaticPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot make the call fail.
            System.EventHandler<PropertyChangedEventArgs> handler = StaticPropertyChanged;
            if (handler != null)
                handler(null, new PropertyChangedEventArgs(propertyName));
        }
        public static ClientUserInfo SelfInfo
        {
            get
            {
                return selfInfo;
            }
            set
            {
                selfInfo = value;
                // Raises on every set, even when the same user object is assigned again.
                NotifyStaticPropertyChanged("SelfInfo");
            }
        }

        static BitmapSource selfHead;
        public static BitmapSource SelfHead
        {
            get
            {
                return selfHead;
            }
            set
            {
                selfHead = value;
                NotifyStaticPropertyChanged("SelfHead");
            }
        }



        public string SyncPath
        {
            get { return _syncPath; }
            set
            {
                _syncPath = value;
                RaisePropertyChanged("SyncPath");
                // The handlers are removed before they are added, so setting the path again does
                // not make every sync event run twice.
                ServerHelper.ClientManager.SyncDirectory.SyncPath = _syncPath;
                // The handlers are instance methods, so -= removes only this instance's delegates;
                // each view model that sets SyncPath adds its own set.
                ServerHelper.ClientManager.SyncDirectory.SyncUpload -= SyncDirectory_SyncUpload;
                ServerHelper.ClientManager.SyncDirectory.SyncDownload -= SyncDirectory_SyncDownload;
                ServerHelper.ClientManager.SyncDirectory.SyncDelete -= SyncDirectory_SyncDelete;
                ServerHelper.ClientManager.SyncDirectory.SyncRename -= SyncDirectory_SyncRename;
                ServerHelper.ClientManager.SyncDirectory.SyncUpload += SyncDirectory_SyncUpload;
                ServerHelper.ClientManager.SyncDirectory.SyncDownload += SyncDirectory_SyncDownload;
                ServerHelper.ClientManager.SyncDirectory.SyncDelete += SyncDirectory_SyncDelete;
                ServerHelper.ClientManager.SyncDirectory.SyncRename += SyncDirectory_SyncRename;

            }
        }

        /// <summary>
        /// Renames the server item to the last segment of newPath, e.g. "D:\Sync\doc\b.txt" gives
        /// "b.txt", then refreshes the cloud view on 执行成功. Items that are neither ClientFileInfo
        /// nor ClientFolderInfo are ignored.
        /// </summary>
        void SyncDirectory_SyncRename(string path, string newPath, DirectoryItem item)
        {
            if (item is ClientFileInfo)
            {
                MyCloudDiskUcVM cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);

                string name = System.IO.Path.GetFileName(newPath);
                ErrorCode ret = cloudDiskVM.RootManager.RenameFile(item as ClientFileInfo, name);
                if (ret == ErrorCode.执行成功)
                {
                    cloudDiskVM.RefreshCommand.Execute(null);
                }
            }
            else if (item is ClientFolderInfo)
            {
                MyCloudDiskUcVM cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);

                string name = System.IO.Path.GetFileName(newPath);
                ErrorCode ret = cloudDiskVM.RootManager.RenameFolder(item as ClientFolderInfo, name);
                if (ret == ErrorCode.执行成功)
                {
                    cloudDiskVM.RefreshCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// A file is deleted on the server at once and the cloud view is refreshed on 执行成功; a
        /// folder is deleted through a DeleteFolderTask instead.
        /// </summary>
        void SyncDirectory_SyncDelete(string path, DirectoryItem item)
        {
            MyCloudDiskUcVM cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);

            if (item is ClientFileInfo)
            {
                // The local file is already gone, so its hash cannot be computed again. Every key
                // of this path is removed instead: the path alone, or the path and a 32-digit MD5.
                lock (uploadList)
                {
                    // Example: path "D:\S\a.txt" has 10 characters, so a key "D:\S\a.txt" plus 32
                    // hex digits has 42 characters and starts with the path, and is removed; a key
                    // for "D:\S\a.txt.bak" is kept because its length differs.
                    uploadList.RemoveAll(x => x == path || (x.Length == path.Length + 32 && x.StartsWith(path, StringComparison.Ordinal)));
                }


                ErrorCode ret = cloudDiskVM.RootManager.DeleteFile(item as ClientFileInfo);
                if (ret == ErrorCode.执行成功)
                {
                    cloudDiskVM.RefreshCommand.Execute(null);
                }


            }
            else if (item is ClientFolderInfo)
            {
                DeleteFolderTask deleteFolderTask = cloudDiskVM.RootManager.CreateDeleteFolderTask(item as ClientFolderInfo, null);
                // The refresh waits for the task's PropertyChanged to report TaskState 执行成功, not
                // for the creation of the task.
                deleteFolderTask.PropertyChanged += (se, e) =>
                {
                    if (deleteFolderTask.TaskState == TaskState.执行成功)
                    {
                        cloudDiskVM.RefreshCommand.Execute(null);
                    }
                };
            }


        }

        void SyncDirectory_SyncDownload(ClientFileInfo file, string path)
        {
            // All of the download work, including the downloadList entry, runs later on the UI
            // thread, so this handler returns at once to the sync code.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    MainViewUcVM mainVM = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
                    MyCloudDiskUcVM cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);
                    var downLoadFIleInfo = new GarbeVo.Cloud.Model.DownLoadFileInfo();
                    downLoadFIleInfo.FileInfo = file;
                    downLoadFIleInfo.LocalPath = ConstDefine.LocalFolderPath;
                    // The server path is the sync folder itself, so the file lands at its path below
                    // the local sync folder, whatever folder the cloud view shows.
                    downLoadFIleInfo.ServerPath = "根目录\\同步";
                    // The key is added right after the download is queued, so the change events
                    // that the download produces while writing the file find it in
                    // SyncDirectory_SyncUpload and are not uploaded back.
                    mainVM.DownloadFiles(ConstDefine.LocalFolderPath, new GarbeVo.Cloud.Model.DownLoadFileInfo[] { downLoadFIleInfo });
                    // downloadList has no lock of its own; both lists are guarded by lock
                    // (uploadList).
                    lock (uploadList)
                    {
                        downloadList.Add(file.Path + file.Length);
                    }
                }
                catch (Exception ex)
                {
                    // A failure is only logged; no key is added and no retry is made.
                    LogHelper.WriteLinInfo("下载同步文件夹文件失败" + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Runs for a local change in the sync folder. A change that comes from a sync download is
        /// absorbed, content already sent is skipped, and new content is queued for upload on the
        /// UI thread into the given server folder.
        /// </summary>
        void SyncDirectory_SyncUpload(string file, ClientFolderInfo folder)
        {
            #region
            if (!string.IsNullOrEmpty(file))
            {
                FileInfo fi = new FileInfo(file);

                // Hidden files are never synced.
                if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    return;
                }
                // Skips names that start with "~" and end with ".tmp", e.g. "~WRD0001.tmp".
                if (fi.Name.StartsWith("~") && fi.Name.EndsWith(".tmp"))
                {
                    return;
                }
            }
            #endregion

            // Maps the local path to the server path, e.g. with LocalFolderPath "D:\Sync",
            // "D:\Sync\doc\a.txt" becomes "根目录\同步\doc\a.txt".
            string serverPath = file.Replace(ConstDefine.LocalFolderPath, "根目录\\同步");
            string downloadKey = "";
            if (folder.FileList != null)
            {
                foreach (ClientFileInfo info in folder.FileList)
                {
                    if (serverPath == info.Path)
                    {
                        // Builds the download key that a sync download of this same server file
                        // would have added; if several entries match, the last one wins.
                        downloadKey = info.Path + info.Length;
                    }
                }
            }
            // The checks and the key added below run under one lock, so that two change events of
            // the same file cannot both pass them. The MD5 is computed once, before the lock, so the
            // lock is not held while the whole file is read.
            string md5 = ComputeMD5(file);
            lock (uploadList)
            {
                foreach (var it in downloadList)
                {
                    if (it == downloadKey)
                    {
                        // Once the download has written the whole file (the local length equals the
                        // server length and the file can be read), its key gives way to the upload
                        // key of that content, so a later edit of the file is uploaded.
                        FileInfo local = new FileInfo(file);
                        // Example: downloadKey "根目录\同步\a.txt120" equals serverPath plus the local
                        // length only once the local file is 120 bytes long; a non-empty md5 shows
                        // the file could be opened for reading.
                        if (md5 != "" && local.Exists && downloadKey == serverPath + local.Length)
                        {
                            downloadList.RemoveAll(x => x == downloadKey);
                            if (!uploadList.Contains(file + md5))
                            {
                                uploadList.Add(file + md5);
                            }
                        }
                        // Returns whether or not the key was swapped, so a change event of a file
                        // that is still being downloaded never starts an upload.
                        return;
                    }
                }
                // The same path with the same MD5 is already recorded, from an earlier upload, a
                // finished download or the initial scan, so nothing has changed.
                for (int i = 0; i < uploadList.Count; i++)
                {
                    string replacedFile = file + md5;
                    if (uploadList[i] == replacedFile)
                    {
                        return;
                    }
                }
                // This adds the key before the upload is queued, so a second change event with the
                // same content returns early.
                if (!uploadList.Exists(x => x.Equals(file + md5)))
                {
                    uploadList.Add(file + md5);
                }
            }
            // On the UI thread, a server file at the same path is deleted before the upload. If
            // that delete fails, the loop goes on and the upload at the end still runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainViewUcVM mainVM = ViewModelFactory.GetViewModel<MainViewUcVM>(true);

                string path = file.Replace(ConstDefine.LocalFolderPath, "根目录\\同步");
                if (folder.FileList != null)
                {
                    foreach (ClientFileInfo info in folder.FileList)
                    {
                        if (info.Path == path)
                        {
                            MyCloudDiskUcVM cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);
                            var error = cloudDiskVM.RootManager.DeleteFile(info);
                            if (error == ErrorCode.执行成功)
                            {
                                mainVM.DoUploaadFile(new string[] { file }, new string[] { }, folder, false);
                                // Returns so the file is not uploaded a second time by the call
                                // after the loop.
                                return;
                            }
                        }
                    }
                }
                mainVM.DoUploaadFile(new string[] { file }, new string[] { }, folder, false);
            }));
        }

        /// <summary>
        /// Records the current content of each file in the local sync folder, subfolders included,
        /// so later change events for unchanged files match an upload key and are not uploaded.
        /// Nothing is done while folder sync is off.
        /// </summary>
        protected void InitLocalFolderFileList()
        {
            if (ConstDefine.FolderSyncEnable)
            {
                string[] items = Directory.GetFiles(ConstDefine.LocalFolderPath, "*.*", System.IO.SearchOption.AllDirectories);
                foreach (var itemPath in items)
                {
                    // The file is read once, before the lock.
                    string key = itemPath + ComputeMD5(itemPath);
                    lock (uploadList)
                    {
                        if (!uploadList.Exists(x => x.Equals(key)))
                        {
                            uploadList.Add(key);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns the file's MD5 as lowercase hex, two digits per byte, so 16 bytes give the 32
        /// characters that SyncDirectory_SyncDelete counts on.
        /// </summary>
        public string ComputeMD5(String fileName)
        {
            String myhashStr = String.Empty;
            try
            {
                if (File.Exists(fileName))
                {
                    // This constructor opens with FileShare.Read, so a file that another process
                    // holds open for writing fails to open and the hash stays empty.
                    using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var md5 = System.Security.Cryptography.MD5.Create();
                        byte[] retVal = md5.ComputeHash(file);
                        md5.Clear();
                        System.Text.StringBuilder stringBuilderHash = new System.Text.StringBuilder();
                        for (int i = 0; i < retVal.Length; i++)
                        {
                            stringBuilderHash.Append(retVal[i].ToString("x2"));
                        }
                        myhashStr = stringBuilderHash.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Empty when the file does not exist or could not be opened or read; callers then
            // build a key from the path alone.
            return myhashStr;
        }
    }
}
