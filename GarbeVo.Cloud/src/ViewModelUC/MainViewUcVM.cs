/*
 * Coordinates cloud disk actions from the toolbar. Uploads go into a pending list and the shared
 * upload queue, and StartUploads turns them into tasks while fewer than five are running;
 * downloads become tasks at once. Task state changes arrive on worker threads and are passed to
 * the UI thread, where finished tasks move to the finish list and the operation history, and the
 * next uploads start. Delete, new folder, move and folder sync work on MyCloudDiskUcVM's selection
 * and RootManager, and the sync folder is saved to a file for the next login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using GPClient;
using GPClient.Entity;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GarbeVo.Cloud.Tool;
using GarbeVo.Cloud.UserControls;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 主界面的VM：工具栏（上传、下载、新建文件夹、移动、删除）、传输队列和同步文件夹
    /// </summary>
    public class MainViewUcVM : CustomViewModel
    {
        /// <summary>
        /// 同时进行的上传数
        /// </summary>
        private const int MaxUploadCount = 5;
        private bool hasSelection;
        private string syncFolder;

        /// <summary>
        /// 开始下载，界面切换到下载列表
        /// </summary>
        public event Action<MainViewUcVM> Download;
        /// <summary>
        /// 开始上传，界面切换到上传列表
        /// </summary>
        public event Action<MainViewUcVM> Upload;

        /// <summary>
        /// 排队中、尚未开始的上传
        /// </summary>
        public List<UpLoadFileInfo> uploadFiles = new List<UpLoadFileInfo>();
        /// <summary>
        /// 本次登录开始的下载，LocalPath为本地文件路径，重试时按它查找
        /// </summary>
        public List<DownLoadFileInfo> downFileList = new List<DownLoadFileInfo>();
        /// <summary>
        /// 网盘的VM
        /// </summary>
        public MyCloudDiskUcVM cloudDiskVM;

        public MainViewUcVM()
        {
            cloudDiskVM = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);
            UploadCommand = new RelayCommand(OnUpload);
            DownloadCommand = new RelayCommand(DownLoadFileToPersonalFolder);
            CreateFolderCommand = new RelayCommand(OnCreateFolder);
            MoveCommand = new RelayCommand(OnMove);
            DeleteFileCommand = new RelayCommand(OnDeleteFile);
            SyncFolderCommand = new RelayCommand(OnSyncFolder);
            // 重新显示文件夹后没有选中项
            MyCloudDiskUcVM.MyCloudDiskLoaded += () => SetEnabled(0);
            // 上次设置的同步文件夹继续同步
            SyncFolder = SerialTool.DeSerialByBinary<string>(ServerHelper.Server.syncFolderPath);
            // A saved folder restarts syncing at once, and a folder that no longer exists only
            // sets an error message; a missing or unreadable file gives null, so nothing starts.
            if (SyncFolder != null)
            {
                OnSyncFolder();
            }
        }

        public RelayCommand UploadCommand { get; private set; }
        public RelayCommand DownloadCommand { get; private set; }
        public RelayCommand CreateFolderCommand { get; private set; }
        public RelayCommand MoveCommand { get; private set; }
        public RelayCommand DeleteFileCommand { get; private set; }
        public RelayCommand SyncFolderCommand { get; private set; }

        /// <summary>
        /// 网盘有选中项时下载、移动、删除按钮可用
        /// </summary>
        public bool HasSelection
        {
            get { return hasSelection; }
            set
            {
                hasSelection = value;
                RaisePropertyChanged("HasSelection");
            }
        }

        /// <summary>
        /// 本地同步文件夹
        /// </summary>
        public string SyncFolder
        {
            get { return syncFolder; }
            set
            {
                syncFolder = value;
                RaisePropertyChanged("SyncFolder");
            }
        }

        /// <summary>
        /// 按网盘选中项的个数设置按钮
        /// </summary>
        public void SetEnabled(int count)
        {
            // Any positive count enables the buttons: 3 selected gives true, and 0 gives false.
            HasSelection = count > 0;
        }

        /// <summary>
        /// 上传用的数据服务器：登录时读出的多云选择，不足两个时请用户选择
        /// </summary>
        private ClientServerInfo[] GetServers(bool ask)
        {
            // This is the shared list in ServerHelper.Server, so a new choice made below also
            // replaces it for later calls.
            List<ClientServerInfo> list = ServerHelper.Server.LSClientSErverInfos;
            // Only non-null entries count; with ask set to false no dialog appears, and the stored
            // list is returned without its nulls.
            if (ask && list.Count(x => x != null) < ConstDefine.MinCloud)
            {
                object data;
                ShowHelper.ShowOkCancleUC<ServerTypeUC>("选择多云环境", MsgBoxBtn.OkCancel, out data);
                ServerTypeUcVM vm = data as ServerTypeUcVM;
                // When no ServerTypeUcVM comes back, the stored list stays as it was.
                if (vm != null)
                {
                    // Public picks come before private ones, and each is replaced by the matching
                    // DataServerList entry found by ServerID; an ID that is not found adds null,
                    // which the final filter removes.
                    list.Clear();
                    foreach (ClientServerInfo info in vm.SelectedPublicList.Cast<ClientServerInfo>().Concat(vm.SelectedPrivateList.Cast<ClientServerInfo>()))
                    {
                        list.Add(ServerHelper.ClientManager.DataServerList.FirstOrDefault(x => x.ServerID == info.ServerID));
                    }
                }
            }
            return list.Where(x => x != null).ToArray();
        }

        private void OnUpload()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                // Files go to the current folder, or to the root when no folder is open; this
                // dialog passes no folders.
                DoUploaadFile(dialog.FileNames, new string[] { }, cloudDiskVM.CurrentFolder ?? cloudDiskVM.RootManager, true);
            }
        }

        /// <summary>
        /// 把本地文件和文件夹（含子文件夹）排入上传队列；showList为true时显示上传列表
        /// </summary>
        public void DoUploaadFile(string[] files, string[] folders, ClientFolderInfo folder, bool showList)
        {
            // The server check runs before anything is queued, so cancelling or picking too few
            // servers uploads nothing; recursive calls find the list already filled and show no
            // dialog.
            if (GetServers(true).Length < ConstDefine.MinCloud)
            {
                return;
            }
            foreach (string file in files)
            {
                UpLoadFileInfo info = new UpLoadFileInfo(new FileInfo(file), folder, Path.GetDirectoryName(file));
                // Each file sits in both lists: uploadFiles holds what has yet to start, while
                // UploadQueue shows it in the transfer list until StartUploads swaps in its task.
                uploadFiles.Add(info);
                ServerHelper.Server.UploadQueue.Add(info);
            }
            foreach (string dir in folders)
            {
                ClientFolderInfo subFolder;
                // Each local folder becomes a cloud folder of the same name under the target; if
                // creating it fails, its contents are skipped.
                if (cloudDiskVM.RootManager.CreateFolder(Path.GetFileName(dir), folder, out subFolder) == ErrorCode.Success)
                {
                    // Recursive calls pass false, so only the outermost call switches to the
                    // upload list, but every level still calls StartUploads.
                    DoUploaadFile(Directory.GetFiles(dir), Directory.GetDirectories(dir), subFolder, false);
                }
            }
            StartUploads();
            if (showList && Upload != null)
            {
                Upload(this);
            }
        }

        /// <summary>
        /// 开始排队中的上传，在队列中用任务替换排队项
        /// </summary>
        private void StartUploads()
        {
            // Only tasks whose TaskState is Running count against the limit: with two running and
            // each new task counted as it starts, three more start and the rest wait until
            // OnTaskEnded calls this again.
            while (uploadFiles.Count > 0 && ServerHelper.Server.UploadQueue.OfType<UploadTask>().Count(x => x.TaskState == TaskState.Running) < MaxUploadCount)
            {
                UpLoadFileInfo info = uploadFiles[0];
                uploadFiles.RemoveAt(0);
                // Servers are read without asking, because DoUploaadFile has already checked them.
                UploadTask task = cloudDiskVM.RootManager.CreateUploadFileTask(info.LocalFile.FullName, info.Folder, GetServers(false), info);
                task.PropertyChanged += Task_PropertyChanged;
                // The pending entry is replaced in place so the row keeps its position; if the
                // entry is no longer in the queue, the task is appended.
                int index = ServerHelper.Server.UploadQueue.IndexOf(info);
                if (index >= 0)
                {
                    ServerHelper.Server.UploadQueue[index] = task;
                }
                else
                {
                    ServerHelper.Server.UploadQueue.Add(task);
                }
            }
        }

        /// <summary>
        /// 下载选中的文件到个人下载文件夹，并显示下载列表
        /// </summary>
        public void DownLoadFileToPersonalFolder()
        {
            // Only files are taken, and files already downloading are skipped, so a repeated click
            // does not queue them twice; ServerPath stays null, so each file lands directly in the
            // download folder.
            DownLoadFileInfo[] infos = cloudDiskVM.SelectedFiles.OfType<ClientFileInfo>()
                .Where(x => x.CurrentState != ItemState.Downloading)
                .Select(x => new DownLoadFileInfo { FileInfo = x, LocalPath = ServerHelper.Server.downLoadFilePath })
                .ToArray();
            // When nothing is selected, or everything selected is already downloading, no tasks
            // are created and the view does not switch to the download list.
            if (infos.Length == 0)
            {
                return;
            }
            DownloadFiles(ServerHelper.Server.downLoadFilePath, infos);
            if (Download != null)
            {
                Download(this);
            }
        }

        /// <summary>
        /// 下载文件：localPath对应每项的ServerPath，文件存放在它下面的相对路径；
        /// ServerPath为空或不是文件路径的前缀时直接存放在localPath下
        /// </summary>
        public void DownloadFiles(string localPath, DownLoadFileInfo[] infos)
        {
            foreach (DownLoadFileInfo info in infos)
            {
                ClientFileInfo file = info.FileInfo;
                // With ServerPath "根目录\a" and file path "根目录\a\b\c.txt" the result is "b\c.txt";
                // with ServerPath null, only the file name is used.
                string relative = info.ServerPath != null && file.Path.StartsWith(info.ServerPath) ? file.Path.Substring(info.ServerPath.Length).TrimStart('\\') : file.Name;
                string path = Path.Combine(localPath, relative);
                FileTool.CheckDirectory(path);
                DownloadTask task = cloudDiskVM.RootManager.CreateDownloadFileTask(file, path, info);
                // Marking the file Downloading keeps it out of later download selections until
                // OnTaskEnded resets the mark.
                file.CurrentState = ItemState.Downloading;
                task.PropertyChanged += Task_PropertyChanged;
                ServerHelper.Server.DownloadQueue.Add(task);
                // Because ServerPath equals the file's own path, passing this record back into
                // DownloadFiles gives an empty relative part, so the file is written to the given
                // localPath itself.
                downFileList.Add(new DownLoadFileInfo { FileInfo = file, LocalPath = path, ServerPath = file.Path });
            }
        }

        /// <summary>
        /// 任务状态在后台线程变化，结束处理交给界面线程
        /// </summary>
        private void Task_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FileTransferTask task = (FileTransferTask)sender;
            // The state is read now, on the worker thread, so the UI step sees the state that
            // raised this event even if the state changes again before that step runs.
            TaskState state = task.TaskState;
            // Only changes away from Running matter; completed, failed and any other non-running
            // states all go to OnTaskEnded.
            if (e.PropertyName == "TaskState" && state != TaskState.Running)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => OnTaskEnded(task, state)));
            }
        }

        /// <summary>
        /// 完成的任务移出队列，记入完成列表和操作历史；失败的留在队列里等待重试或取消
        /// </summary>
        private void OnTaskEnded(FileTransferTask task, TaskState state)
        {
            UploadTask upTask = task as UploadTask;
            DownloadTask downTask = task as DownloadTask;
            if (downTask != null)
            {
                // Every ended download clears the Downloading mark, whether it succeeded or not,
                // so the file can be selected again.
                downTask.FileInfo.CurrentState = ItemState.None;
            }
            if (state == TaskState.Completed)
            {
                ClientFileInfo file = upTask != null ? upTask.FileInfo : downTask.FileInfo;
                (upTask != null ? ServerHelper.Server.UploadQueue : ServerHelper.Server.DownloadQueue).Remove(task);
                // The finish record holds "UP" or "DOWN", the current time, the task's FilePath
                // and the file ID, and is inserted first so the newest entry leads.
                ServerHelper.Server.TransferFinishList.Insert(0, new TaskFinish { UpOrDown = upTask != null ? "UP" : "DOWN", FinishTime = DateTime.Now, FilePath = task.FilePath, FileId = file.ID });
                AddHistory(file, upTask != null ? OperateType.Upload : OperateType.Download, upTask != null ? "您上传了文件  " : "您下载了文件  ");
                // An upload into the folder now on screen reloads that folder so the new file
                // appears; uploads into other folders do not refresh the view.
                if (upTask != null && upTask.Folder == cloudDiskVM.CurrentFolder)
                {
                    cloudDiskVM.OnSelectedFolderPath(upTask.Folder);
                }
            }
            if (upTask != null)
            {
                // Every ended upload, completed or failed, stops counting as Running and so lets
                // the next pending uploads start.
                StartUploads();
            }
        }

        private static void AddHistory(DirectoryItem item, OperateType type, string desc)
        {
            // The newest entry goes first, and Desc is the fixed prefix plus the item name, for
            // example "您删除了文件  " followed by "a.txt".
            ServerHelper.Server.DiskOperateHistory.Insert(0, new DiskOperate
            {
                Name = item.Name,
                IsFile = item is ClientFileInfo,
                Id = item.ID,
                Desc = desc + item.Name,
                OperateDateTime = DateTime.Now,
                OperateType = type
            });
        }

        /// <summary>
        /// 删除网盘中选中的文件和文件夹，文件夹以任务删除
        /// </summary>
        private void OnDeleteFile()
        {
            // A copied list is used, so the loop does not depend on the live selection while items
            // are being deleted.
            List<DirectoryItem> items = cloudDiskVM.SelectedFiles.OfType<DirectoryItem>().ToList();
            // An empty selection returns without asking; the prompt shows the item count, so 3
            // items give "确定要删除选中的3项吗？".
            if (items.Count == 0 || ShowHelper.MessageBoxDialog("提示", "确定要删除选中的" + items.Count + "项吗？", MsgBoxBtn.OkCancel) != CustomDialogResult.OK)
            {
                return;
            }
            foreach (DirectoryItem item in items)
            {
                ClientFileInfo file = item as ClientFileInfo;
                if (file != null)
                {
                    // Files are deleted directly, one at a time; a failure shows a message, and
                    // the loop goes on with the next item.
                    ErrorCode code = cloudDiskVM.RootManager.DeleteFile(file);
                    if (code == ErrorCode.Success)
                    {
                        AddHistory(file, OperateType.Delete, "您删除了文件  ");
                    }
                    else
                    {
                        ShowHelper.MessageBoxDialog("删除失败", file.Name + "：" + EnumMapping.ErrorCodeToStr(code));
                    }
                    continue;
                }
                DeleteFolderTask task = cloudDiskVM.RootManager.CreateDeleteFolderTask((ClientFolderInfo)item, null);
                task.PropertyChanged += (s, e) =>
                {
                    // When the folder task completes on its own thread, the history entry and a
                    // second refresh are posted to the UI thread.
                    if (e.PropertyName == "TaskState" && task.TaskState == TaskState.Completed)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddHistory(item, OperateType.Delete, "您删除了文件夹  ");
                            cloudDiskVM.RefreshCommand.Execute(null);
                        }));
                    }
                };
            }
            // This refresh runs at once, so deleted files disappear straight away, while each
            // folder disappears after its own task's refresh.
            cloudDiskVM.RefreshCommand.Execute(null);
        }

        /// <summary>
        /// 在网盘当前文件夹中新建文件夹
        /// </summary>
        private void OnCreateFolder()
        {
            string name = ShowHelper.ShowTextBox("请输入文件夹名称", "新建文件夹", "新建文件夹");
            if (!string.IsNullOrEmpty(name))
            {
                // The name is sent through the messenger under the "CreateFolder" token; this
                // class creates no folder itself.
                Messenger.Default.Send(new NotificationMessage(this, name), "CreateFolder");
            }
        }

        /// <summary>
        /// 把选中项移动到输入路径的文件夹
        /// </summary>
        private void OnMove()
        {
            string path = ShowHelper.ShowTextBox("请输入目标文件夹路径，如 根目录\\文件夹", "移动到", cloudDiskVM.CurrentFolder.Path);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // The trailing backslash is removed, so "根目录\a\" and "根目录\a" find the same folder.
            ClientFolderInfo target = FindFolder(path.TrimEnd('\\'));
            if (target == null)
            {
                ShowHelper.MessageBoxDialog("提示", "文件夹不存在：" + path);
                return;
            }
            // The target folder is sent as the message's sender under the "MoveFolder" token; this
            // class moves nothing itself.
            Messenger.Default.Send(new NotificationMessage(target, "MoveFolder"), "MoveFolder");
        }

        /// <summary>
        /// 按 根目录\a\b 形式的路径从根目录逐级查找文件夹，未加载的子文件夹列表先加载
        /// </summary>
        private ClientFolderInfo FindFolder(string path)
        {
            // "根目录\a\b" splits into three names: the first must equal the root's name, and then a
            // and b are looked up in turn.
            string[] names = path.Split('\\');
            ClientFolderInfo folder = cloudDiskVM.RootManager;
            if (names[0] != folder.Name)
            {
                return null;
            }
            foreach (string name in names.Skip(1))
            {
                // A child list that has not been loaded is loaded before the search; if it is
                // still null afterwards, the lookup returns null.
                if (folder.FolderList == null)
                {
                    folder.UpdateFolderList();
                }
                // Names must match exactly, and the first folder with that name is taken.
                folder = folder.FolderList == null ? null : folder.FolderList.FirstOrDefault(x => x.Name == name);
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        /// <summary>
        /// 开始同步SyncFolder，并记下它供下次登录使用
        /// </summary>
        private void OnSyncFolder()
        {
            // An empty or missing folder only sets an error message, and the previous sync
            // settings stay as they were.
            if (string.IsNullOrEmpty(SyncFolder) || !Directory.Exists(SyncFolder))
            {
                ErrorMessage = "文件夹不存在";
                return;
            }
            // Sync is switched on through the global ConstDefine settings, and the path is saved
            // to a file so the constructor resumes syncing at the next login.
            ConstDefine.LocalFolderPath = SyncFolder;
            ConstDefine.FolderSyncEnable = true;
            SerialTool.SerialByBinary(SyncFolder, ServerHelper.Server.syncFolderPath);
            SyncPath = SyncFolder;
            ErrorMessage = "正在同步：" + SyncFolder;
        }
    }
}
