/*
 * Presents one server folder at a time in DirectoryItems, with folders listed ahead of files, and
 * tracks navigation two ways: ParentFolders as the breadcrumb chain of opened folders below the
 * root, and historyList for forward steps. Every listing change ends in BindData, which sets
 * CurrentFolder at once and rebuilds DirectoryItems on the WPF dispatcher, so worker threads used
 * for refresh, folder loading and moves can call it. Folder creation and moves arrive as messenger
 * notifications. Moves into or out of the 根目录\\同步 subtree are mirrored under
 * ConstDefine.LocalFolderPath when ConstDefine.FolderSyncEnable is set. Deleting, downloading,
 * toolbar enabling and task cancelling are handed to MainViewUcVM and DeliverListUcVM obtained
 * from ViewModelFactory.
 */
using GPClient.Entity;
using GPCommon;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Interactivity;
using System.Linq.Expressions;
using System.Windows.Input;
using System.IO;
using DirectoryItem = GPClient.Entity.DirectoryItem;
using ClientFileInfo = GPClient.Entity.ClientFileInfo;
using ClientFolderInfo = GPClient.Entity.ClientFolderInfo;
using System.Threading;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.UserControls.Disk;

using Microsoft.Win32;
using System.Data.SQLite;

using GarbeVo.Cloud.Controls;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// IsLoading and ErrorMessage are not declared here, so they come from CustomViewModel, which
    /// also calls OnLoad.
    /// </summary>
    public class MyCloudDiskUcVM : CustomViewModel
    {

        private ObservableCollection<object> downLoadList;
        private bool isAllSelected;
        /// <summary>
        /// Breadcrumb chain, oldest first. GoToFolder appends each opened folder,
        /// OnSelectedFolderPath trims everything after a chosen entry, and OnGoRootFolder empties
        /// it, so the root itself is never an entry and the last entry is normally the current
        /// folder.
        /// </summary>
        private ObservableCollection<ClientFolderInfo> parentFolders;
        private GPClient.DirectoryManager _rootManager;
        private ClientFolderInfo currentFolder;
        private ObservableCollection<DirectoryItem> _directoryItems;

        /// <summary>
        /// Read by MoveFile as the items to move and by OnSelectionChanged for its count. It is
        /// typed IList, so MoveFile treats each element as object and casts it.
        /// </summary>
        private IList selectedFiles;

        private bool isShowPng = true;

        public static event MyCloudDiskLoadedHandle MyCloudDiskLoaded;

        /// <summary>
        /// Forward-navigation record that starts with the root. ResetHistoryList appends or trims
        /// it when a folder is opened by double-click, and OnAdvance steps through it. OnBack uses
        /// ParentFolders instead, so going back does not move a position in this list.
        /// </summary>
        internal List<ClientFolderInfo> historyList = new List<ClientFolderInfo>();
        public MyCloudDiskUcVM()
        {
            this.SelectedFolderPathCommand = new RelayCommand<object>(OnSelectedFolderPath);
            this.GoFolderCommand = new RelayCommand<MouseButtonEventArgs>(OnGoFolder);
            this.GoRootFolderCommand = new RelayCommand(OnGoRootFolder);
            this.SelectionChangedCommand = new RelayCommand(OnSelectionChanged);
            this.BackCommand = new RelayCommand(OnBack);
            this.AdvanceCommand = new RelayCommand(OnAdvance);
            this.RefreshCommand = new RelayCommand(OnRefresh);
            this.CancelDownLoadTask = new RelayCommand<long>(DoCancelDownLoadTask);
            this.DeleteFileCommand = new RelayCommand(OnDeleteFile);
            this.ServerListCommand = new RelayCommand<DirectoryItem>(OnServerList);
            this.SeachCommand = new RelayCommand<string>(OnSeach);

            // Tokens select which notification reaches which handler: "CreateFolder" carries the
            // new folder name in Notification, and "MoveFolder" carries the target folder as
            // Sender.
            Messenger.Default.Register<NotificationMessage>(this, "CreateFolder", OnCreateFolder);
            Messenger.Default.Register<NotificationMessage>(this, "MoveFolder", MoveFile);
            this.ParentFolders = new ObservableCollection<ClientFolderInfo>();
            this.SelectedFiles = new ObservableCollection<DirectoryItem>();
            // RootManager is passed wherever a ClientFolderInfo is expected, so the root directory
            // serves as the first history entry and as a bindable folder.
            this.RootManager = ServerHelper.ClientManager.RootDirectory;
            this.historyList.Add(RootManager);
        }


        protected override void OnLoad()
        {
            IsLoading = true;
            // A fresh collection needs the CollectionChanged handler attached, otherwise IsShowPng
            // stops following the item count.
            DirectoryItems = new ObservableCollection<DirectoryItem>();
            DirectoryItems.CollectionChanged += DirectoryItems_CollectionChanged;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BindData(ServerHelper.ClientManager.RootDirectory);
                }));
            // BeginInvoke returns at once, so the flag is cleared before the queued BindData has
            // run.
            IsLoading = false;
        }

      

        /// <summary>
        /// Keeps IsShowPng true exactly while the listing is empty. It fires on every add and
        /// remove, so during a rebuild the value flips until the last item lands.
        /// </summary>
        void DirectoryItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            if (DirectoryItems.Count == 0)
            {
                IsShowPng = true;
            }
            else
            {
                IsShowPng = false;
            }
        }


        public ObservableCollection<object> DownLoadList
        {

            get { return downLoadList; }
            set { downLoadList = value; RaisePropertyChanged("DownLoadList"); }
        }

        public bool IsShowPng 
        {

            get { return isShowPng; }
            set
            {
                // Returning early on an equal value skips a PropertyChanged event for every item
                // added to a non-empty list.
                if (isShowPng == value)
                {
                    return;
                }
                isShowPng = value; RaisePropertyChanged("IsShowPng");
            }
        }

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            set { isAllSelected = value; RaisePropertyChanged("IsAllSelected"); }
        }

        private bool listIconChecked = false;

        /// <summary>
        /// 是否显示图标
        /// </summary>
        public bool ListIconChecked 
        {

            get { return listIconChecked; }
            set { listIconChecked = value; RaisePropertyChanged("ListIconChecked"); }
        }




        public ObservableCollection<ClientFolderInfo> ParentFolders
        {
            get { return parentFolders; }
            set { parentFolders = value; RaisePropertyChanged("ParentFolders"); }
        }

        public GPClient.DirectoryManager RootManager
        {
            get { return _rootManager; }
            set { _rootManager = value; RaisePropertyChanged("RootManager"); }
        }

        public ClientFolderInfo CurrentFolder
        {
            get { return currentFolder; }
            // Unlike the other properties, this setter raises no PropertyChanged, so bindings to
            // CurrentFolder do not update on navigation.
            set { currentFolder = value; }
        }

        public ObservableCollection<DirectoryItem> DirectoryItems
        {
            get { return _directoryItems; }
            set { _directoryItems = value; RaisePropertyChanged("DirectoryItems"); }
        }

        public IList SelectedFiles
        {
            get { return selectedFiles; }
            set { selectedFiles = value; RaisePropertyChanged("SelectedFiles"); }
        }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand DeleteFileCommand { get; private set; }
        public RelayCommand<object> SelectedFolderPathCommand { get; private set; }
        public RelayCommand AdvanceCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> GoFolderCommand { get; private set; }
        public RelayCommand GoRootFolderCommand { get; private set; }
        public RelayCommand SelectionChangedCommand { get; private set; }
        public RelayCommand<string> SeachCommand { get; private set; }
        public RelayCommand<DirectoryItem> ServerListCommand { get; private set; }
        public RelayCommand BackCommand { get; private set; }
        public RelayCommand<long> CancelDownLoadTask { get; private set; }

        /// <summary>
        /// 取消下载文件
        /// </summary>
        /// <param name="ID"></param>
        void DoCancelDownLoadTask(long ID)
        {
            // Cancellation is owned by the transfer list view model, and this method only forwards
            // the task ID to it.
            DeliverListUcVM deliverListUcVM = ViewModelFactory.GetViewModel<DeliverListUcVM>(true);
            deliverListUcVM.CancelTaskByID(ID);

        }


        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="str"></param>
        void OnSeach(string str)
        {
            // Blank or whitespace-only text ends the search and restores the full listing: the
            // root when there is no breadcrumb, otherwise the last breadcrumb entry through
            // OnSelectedFolderPath, which rebinds it.
            if (string.IsNullOrEmpty(str.Trim()))
            {
                if (ParentFolders.Count==0)
                {
                    OnGoRootFolder();

                }
                else
                    OnSelectedFolderPath(ParentFolders.Last());
                return;
            }

            List<DirectoryItem> list = new List<DirectoryItem>();


            // Only the current folder's cached lists are scanned, not subfolders. ToUpper on both
            // sides makes the match case-insensitive, so "rep" finds "Report.doc". Matching
            // folders come before matching files.
            foreach (ClientFolderInfo dir in currentFolder.FolderList)
            {
                if (dir.Name.ToUpper().Contains(str.ToUpper()))
                {
                    list.Add(dir);
                }
            }

            foreach (ClientFileInfo file in currentFolder.FileList)
            {
              
                if (file.Name.ToUpper().Contains(str.ToUpper()))
                {
                    list.Add(file);
                }
            }
            // The results replace the collection without touching CurrentFolder, so clearing the
            // search or refreshing brings the full folder back.
            DirectoryItems = new ObservableCollection<DirectoryItem>(list);
            DirectoryItems.CollectionChanged += DirectoryItems_CollectionChanged;
        }

        void OnDeleteFile()
        {
            MainViewUcVM mainViewVm = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
            mainViewVm.DeleteFileCommand.Execute(null);
        }
        void OnRefresh()
        {
            // Both lists are reloaded from the server on a pool thread. BindData then marshals the
            // list rebuild to the dispatcher itself, so it can be called from here.
            ThreadPool.QueueUserWorkItem(obj => 
            {
                IsLoading = true;
                ErrorCode fileListCode = currentFolder.UpdateFileList();
                ErrorCode folderListCode = currentFolder.UpdateFolderList();
                BindData(currentFolder);
                IsLoading = false;
            });
        }

        void OnAdvance()
        {
            // Example: history [root, A, B] with current A gives index 1, which is less than 2, so
            // the view goes to B. At the last entry it stops. GoToFolder appends the folder to
            // ParentFolders again.
            int index = historyList.IndexOf(currentFolder);
            if (index >= historyList.Count - 1)
                return;
            GoToFolder(historyList[index + 1]);
        }
        void OnBack()
        {

            // The parent is the second-to-last breadcrumb, because the last one is the current
            // folder. Example: [A, B] picks A and trims B off. With fewer than two entries the
            // view returns to the root.
            int index = parentFolders.Count - 2;
            if (index < 0)
            {
                OnGoRootFolder();
            }
            else
                OnSelectedFolderPath(parentFolders[index]);
        }



        void MoveFile(NotificationMessage message)
        {
            // All moves run on a pool thread because each one is a server call, and local sync
            // work can include downloads and directory trees.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                List<DirectoryItem> list = new List<DirectoryItem>();
                IsLoading = true;
                // The "MoveFolder" notification carries the destination folder as its Sender.
                ClientFolderInfo targetFolder = message.Sender as ClientFolderInfo;
                ErrorCode code = ErrorCode.InvalidParameters;
                foreach (object file in SelectedFiles)
                {
                    // The target folder itself cannot move into itself, so it is skipped and the
                    // loop goes on with the next item.
                    if ((object)targetFolder == file)
                    {
                        continue;
                    }
                    if (file is ClientFileInfo)
                    {
                        try
                        {
                            // The source path is read before the move, so the later local-delete
                            // check tests where the item was, even if the move changes Path.
                            string path = ((ClientFileInfo)file).Path;
                            code = RootManager.MoveFile((ClientFileInfo)file, targetFolder, ((ClientFileInfo)file).Name);
                            // Local mirroring maps server paths by replacing the 根目录\\同步 prefix
                            // with ConstDefine.LocalFolderPath. For example, 根目录\\同步\\Docs becomes
                            // LocalFolderPath + "\\Docs". Only successful moves into that subtree
                            // are downloaded locally.
                            if (code == ErrorCode.Sucess && targetFolder.Path.StartsWith("根目录\\同步")&& ConstDefine.FolderSyncEnable)
                            {
                                MainViewUcVM mainViewVm = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
                                DownLoadFileInfo[] infos = new DownLoadFileInfo[1];
                                infos[0] = new DownLoadFileInfo();
                                infos[0].FileInfo = file as ClientFileInfo;
                                infos[0].LocalPath = ConstDefine.LocalFolderPath;
                                // The file goes straight into the target's local folder.
                                infos[0].ServerPath = targetFolder.Path;
                                mainViewVm.DownloadFiles(targetFolder.Path.Replace("根目录\\同步",ConstDefine.LocalFolderPath), infos);
                            }

                            if (code == ErrorCode.Sucess && path.StartsWith("根目录\\同步") && ConstDefine.FolderSyncEnable)
                            {
                                // A file moved out of the synced subtree loses its local copy at
                                // the mapped old path.
                                File.Delete(path.Replace("根目录\\同步", ConstDefine.LocalFolderPath));
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message box must run on the UI thread. Invoke blocks this worker
                            // until the dialog closes, so the remaining items wait.
                            Application.Current.Dispatcher.Invoke(new Action(() => ShowHelper.MessageBoxDialog("异常：", ex.Message, MsgBoxBtn.Ok, false, false)));
                        }
                      
                    }
                    else
                    {
                        try
                        {
                            string path = ((ClientFolderInfo)file).Path;
                            code = RootManager.MoveFolder((ClientFolderInfo)file, targetFolder, ((ClientFolderInfo)file).Name);

                            if (code == ErrorCode.Sucess && targetFolder.Path.StartsWith("根目录\\同步") && ConstDefine.FolderSyncEnable)
                            {
                                MainViewUcVM mainViewVm = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
                                // A folder is mirrored with every folder and file under it; each file
                                // keeps its path below the target folder.
                                List<DownLoadFileInfo> infos = new List<DownLoadFileInfo>();
                                // The depth-first walk uses an explicit stack, so deep trees do
                                // not recurse.
                                Stack<ClientFolderInfo> folders = new Stack<ClientFolderInfo>();
                                folders.Push((ClientFolderInfo)file);
                                while (folders.Count > 0)
                                {
                                    ClientFolderInfo folder = folders.Pop();
                                    // Subfolders not yet opened have null lists, so they are
                                    // fetched from the server here before their contents can be
                                    // queued.
                                    if (folder.FileList == null) folder.UpdateFileList();
                                    if (folder.FolderList == null) folder.UpdateFolderList();
                                    // CreateDirectory also creates missing parent directories and
                                    // does nothing if the directory exists, so empty subfolders
                                    // still appear locally.
                                    Directory.CreateDirectory(folder.Path.Replace("根目录\\同步", ConstDefine.LocalFolderPath));
                                    foreach (ClientFolderInfo sub in folder.FolderList ?? new ClientFolderInfo[0]) folders.Push(sub);
                                    foreach (ClientFileInfo item in folder.FileList ?? new ClientFileInfo[0]) infos.Add(new DownLoadFileInfo { FileInfo = item, LocalPath = ConstDefine.LocalFolderPath, ServerPath = targetFolder.Path });
                                }
                                mainViewVm.DownloadFiles(targetFolder.Path.Replace("根目录\\同步", ConstDefine.LocalFolderPath), infos.ToArray());
                            }

                            if (code == ErrorCode.Sucess && path.StartsWith("根目录\\同步") && ConstDefine.FolderSyncEnable)
                            {
                                // The recursive delete removes the old local copy of the folder
                                // with all its contents.
                                Directory.Delete(path.Replace("根目录\\同步", ConstDefine.LocalFolderPath),true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => ShowHelper.MessageBoxDialog("异常：", ex.Message, MsgBoxBtn.Ok, false, false)));
                        }
                     }
                    // The code is checked after both branches. It starts as InvalidParameters and
                    // is reassigned only by a move call.
                    if (code == ErrorCode.Sucess)
                    {
                        list.Add((DirectoryItem)file);
                    }
                }
                // The current folder is rebound once all items are handled, so the listing
                // reflects the moves only at the end.
                BindData(currentFolder);
                IsLoading = false;
            });
        }

        void OnCreateFolder(NotificationMessage e)
        {
            ClientFolderInfo folder;
            // The notification text is used as the new folder's name, and the folder is created
            // inside the folder currently shown.
            var errorCode = RootManager.CreateFolder(e.Notification, CurrentFolder, out folder);
            if (errorCode == ErrorCode.Sucess)
            {
                // The new entry goes among the folders, ahead of the files. No files means append.
                // No folders means index 0. Otherwise, with 3 folders and 2 files, Insert(2)
                // places it just before the last listed folder.
                if (currentFolder.FileList==null ||currentFolder.FileList.Length==0)
	            {
                    DirectoryItems.Add(folder);
                }
                else if (currentFolder.FolderList.Length == 0)
                {
                    DirectoryItems.Insert(0, folder);
                }
                else
                {
                    DirectoryItems.Insert(currentFolder.FolderList.Length - 1, folder);
                }

                DiskOperate diskOperate = new DiskOperate();
                diskOperate.Name = folder.Name;
                diskOperate.IsFile = false;
                diskOperate.Id = folder.ID;
                diskOperate.Desc = "您新建了文件夹  " + folder.Name;
                diskOperate.OperateDateTime = DateTime.Now;
                diskOperate.OperateType = OperateType.CreateFolder;
                // Index 0 keeps the operation history newest-first.
                ServerHelper.Server.DiskOperateHistory.Insert(0, diskOperate);
            }
        }

        void OnServerList(DirectoryItem item)
        {
            // Clicking a file that is being transferred cancels its task. Any other file opens the
            // fragment-distribution dialog for it. Folders are ignored.
            if (item is ClientFileInfo)
            {
                //取消下载
                if (item.CurrentState == ItemState.InDeliver)
                {
                    DoCancelDownLoadTask(item.ID);
                    return;
                }

                ShowHelper.ShowDialogUc<FileDetailUC>("碎片分布信息", new object[] { item }, true, false);
            }
        }
        public void OnSelectedFolderPath(object obj)
        {
            // Clicking the breadcrumb of the folder already shown only rebinds it from its cached
            // lists.
            if (currentFolder == (ClientFolderInfo)obj)
            {
                BindData((ClientFolderInfo)obj);
                return;
            }
            // Removing at a fixed index while i is held in place trims every later entry. Example:
            // [A, B, C, D] with B clicked gives index 2, C and D are removed, and [A, B] remains.
            // A folder not in the chain gives index 0 and clears the chain.
            int index = ParentFolders.IndexOf((ClientFolderInfo)obj);
            index++;
            for (int i = index; i < ParentFolders.Count; i++)
            {
                ParentFolders.RemoveAt(index);
                i--;
            }
            BindData((ClientFolderInfo)obj);
        }
        private void OnSelectionChanged()
        {
            MainViewUcVM mainViewVm = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
            // The main view enables or disables its actions from the number of selected items.
            mainViewVm.SetEnabled(SelectedFiles.Count);
        }
        void OnGoFolder(MouseButtonEventArgs e)
        {
            FrameworkElement ele = e.OriginalSource as FrameworkElement;
            if (ele != null)
            {

                // OriginalSource is usually an inner element such as a text block, so the visual
                // tree is walked upward to the ListViewItem whose DataContext holds the
                // double-clicked entry.
                DependencyObject item = ele
                .GetSelfAndAncestors().FirstOrDefault(x => x is ListViewItem);
                if (item != null)
                {
                    var clientFolderInfo = ((ListViewItem)item).DataContext as GPClient.Entity.ClientFolderInfo;
                    if (clientFolderInfo != null)
                    {
                        // The history is updated before navigating, while currentFolder still
                        // names the folder being left, because ResetHistoryList locates it there.
                        ResetHistoryList(clientFolderInfo);
                        GoToFolder(clientFolderInfo);
                    }
                    else
                    {
                        ClientFileInfo file = ((ListViewItem)item).DataContext as ClientFileInfo;
                        if (file != null)
                        {
                            MainViewUcVM mainViewVm = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
                            // A double-clicked file is downloaded through the main view model
                            // rather than opened here.
                            mainViewVm.DownLoadFileToPersonalFolder();
                        }
                    }
                }
            }

        }

        void ResetHistoryList(ClientFolderInfo clientFolderInfo)
        {
            // Example: [root, A, B] with current A and C opened gives [root, A, C]. Opening B from
            // A leaves the list unchanged, because B is already present. If currentFolder is
            // missing from the list, index -1 removes every entry before the new one is added.
            int index = historyList.IndexOf(currentFolder);
            if (index == historyList.Count - 1)
            {
                historyList.Add(clientFolderInfo);
            }
            else
            {
                if (!historyList.Contains(clientFolderInfo))
                {
                    historyList.RemoveRange(index + 1, historyList.Count - index - 1);
                    historyList.Add(clientFolderInfo);
                }
            }
        }

        void GoToFolder(ClientFolderInfo clientFolderInfo)
        {
            if (clientFolderInfo != null)
            {
                // Both lists are cached, so the folder is shown without a server round-trip.
                if (clientFolderInfo.FolderList != null && clientFolderInfo.FileList != null)
                {
                    BindData(clientFolderInfo);
                    ParentFolders.Add(clientFolderInfo);
                }
                else
                {
                    IsLoading = true;
                    // A background thread fetches the lists so the UI stays responsive.
                    // IsBackground lets the process exit while a fetch is pending.
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            ErrorCode fileListCode = clientFolderInfo.UpdateFileList();
                            ErrorCode folderListCode = clientFolderInfo.UpdateFolderList();
                            if (fileListCode == ErrorCode.Sucess && folderListCode == ErrorCode.Sucess)
                            {
                                // ParentFolders is bound to the view, so it is changed on the
                                // dispatcher. BindData dispatches its own work, so it can be
                                // called here directly.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ParentFolders.Add(clientFolderInfo);
                                }));
                                BindData(clientFolderInfo);
                            }
                            else ErrorMessage = "获取文件失败";
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLinInfo(ex.Message);
                        }
                        finally
                        {
                            // Runs on success, failure and exception alike, so the loading state
                            // is always cleared.
                            IsLoading = false;
                        }
                    });
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        void OnGoRootFolder()
        {
            // RootManager is re-read from the client manager, so a replaced root directory object
            // is picked up. historyList is not reset.
            RootManager = ServerHelper.ClientManager.RootDirectory;
            CurrentFolder = ServerHelper.ClientManager.RootDirectory;
            BindData(RootManager);
            ParentFolders.Clear();
        }

        void BindData(ClientFolderInfo folder)
        {

            // CurrentFolder is set immediately on the calling thread. The queued rebuild reads
            // CurrentFolder when it runs, so if two binds are queued close together, both render
            // the later folder.
            CurrentFolder = folder;
         

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DirectoryItems.Clear();
                // Both FolderList and FileList must be non-null here. Callers load them first, as
                // GoToFolder and OnRefresh do.
                foreach (ClientFolderInfo item in CurrentFolder.FolderList)
                {

                    // A folder with ID -2 is left out whenever ServerHelper.Server.syncFolderPath
                    // is null or empty.
                    if (string.IsNullOrEmpty(ServerHelper.Server.syncFolderPath))
                    {
                        if (item.ID == -2)
                        {
                            continue;
                        }
                    }

                    DirectoryItems.Add(item);
                }
                // Rebuilding the collection orders the folders by ID, so a folder with a negative
                // ID sorts to the top. The new instance gets the CollectionChanged handler again, so
                // IsShowPng keeps following later changes. Files are appended after the sort, so
                // they keep server order below the folders.
                DirectoryItems = new ObservableCollection<DirectoryItem>(DirectoryItems.OrderBy(x => x.ID).ToList());
                DirectoryItems.CollectionChanged += DirectoryItems_CollectionChanged;
                foreach (ClientFileInfo item in CurrentFolder.FileList)
                {
                    DirectoryItems.Add(item);
                }

                // The static event notifies every subscriber after each completed rebuild,
                // including rebuilds caused by refreshes and moves.
                MyCloudDiskLoaded();

            }));
        }


    }
}
