/*
 * Shows a group's shared files and lets the user download, upload or delete them. LoadFiles
 * fetches the file list from the server, copies each entry into an observable
 * CustomClientGroupFileInfo and marks which files the current user may delete. It runs on load and
 * again after each delete or finished upload. Downloads and uploads become transfer tasks that are
 * added to the shared GroupFileTransferUcVM, which displays them. This view model subscribes to
 * each task's PropertyChanged and reacts through the WPF dispatcher when TaskState becomes Success
 * or Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using GPClient;
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// GroupFileUc 的ViewModel
    /// </summary>
    public class GroupFileUcVM : CustomViewModel
    {
        private ClientGroupInfo groupInfo;
        private ObservableCollection<CustomClientGroupFileInfo> groupFiles;

        public GroupFileUcVM(ClientGroupInfo group)
        {
            this.groupInfo = group;
            DownloadFileCommand = new RelayCommand<CustomClientGroupFileInfo>(OnDownloadFile);
            DeleteFileCommand = new RelayCommand<CustomClientGroupFileInfo>(OnDeleteFile);
            UploadFileCommand = new RelayCommand(OnUploadFile); 
        }

        protected override void OnLoad()
        {
            LoadFiles();
        }

        /// <summary>
        /// Static, so it is shared by all instances. After a group's data server list has been
        /// updated successfully it is not updated again for the rest of the process, while a failed
        /// update is retried on the next load.
        /// </summary>
        static List<long> UpdatedServerList = new List<long>();
        private void LoadFiles()
        {
            ClientGroupFileInfo[] files=null;
            try
            {
                if (!UpdatedServerList.Contains(groupInfo.GroupID))
                {
                    ErrorCode errorCode= ServerHelper.ClientManager.UpdateGroupDataServerList(groupInfo.GroupID);
                    if (errorCode==ErrorCode.Success)
                    {
                        UpdatedServerList.Add(groupInfo.GroupID);
                    }
                }
                // Requests files created from DateTime.MinValue up to now, with the fixed further
                // arguments shown. A failure code is shown through the dispatcher but does not
                // stop the list rebuild below.
                ErrorCode code = ServerHelper.ClientManager.GetGroupFileList(groupInfo.GroupID,DateTime.MinValue,DateTime.Now,0,1000,SelectType.ByCreationTime,true,out files);
                if (code != ErrorCode.Success)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => ShowHelper.MessageBoxDialog("提示：", EnumMapping.ErrorCodeToStr(code), MsgBoxBtn.Ok)));
                }
            }
            catch (Exception ex)
            {
                ShowHelper.MessageBoxDialog("异常：", ex.StackTrace, MsgBoxBtn.Ok);
            }
            finally
            {
                // Runs in finally, so the list is rebuilt whenever files were returned, even if a
                // later step threw. When files stays null, the previous GroupFiles collection is
                // kept.
                if (files != null)
                {
                    // A new collection is assigned rather than the old one cleared, so the setter
                    // raises GroupFiles once for the whole reload.
                    GroupFiles = new ObservableCollection<CustomClientGroupFileInfo>();

                    #region 数组里的ClientGroupFileInfo转Observation对象的CustomClientGroupFileInfo
                    foreach (ClientGroupFileInfo item in files)
                    {
                        CustomClientGroupFileInfo groupFile = new CustomClientGroupFileInfo();
                        groupFile.UserID = item.UserID;
                        groupFile.ServerInfoList = item.ServerInfoList;
                        groupFile.Seed = item.Seed;

                        groupFile.Length = item.Length;
                        groupFile.GroupID = item.GroupID;
                        groupFile.FileName = item.FileName;
                        groupFile.FileID = item.FileID;
                        groupFile.EncryptionKey = item.EncryptionKey;
                        groupFile.CreationTime = item.CreationTime;
                        GroupFiles.Add(groupFile);
                    }
                    #endregion

                    //判断只有组创建或文件上传者（和管理者）才能删除组文件
                    foreach (var item in GroupFiles)
                    {
                        try
                        {
                            // The file's uploader, or any user when groupInfo.Creator is true,
                            // gets CanDelete. Otherwise CanDelete keeps its default, and an
                            // exception here only skips that item.
                            if (item.UserID == ServerHelper.ClientManager.UserID || groupInfo.Creator)
                            {
                                item.CanDelete = true;
                            }
                        }
                        catch (Exception)
                        {	
                        }
                    }
                }
            }
        }

        #region 属性
        public ObservableCollection<CustomClientGroupFileInfo> GroupFiles
        {
            get { return groupFiles; }
            set
            {
                groupFiles = value;
                RaisePropertyChanged("GroupFiles");
            }
        }
        #endregion

        #region 命令
        public RelayCommand<CustomClientGroupFileInfo> DownloadFileCommand { get; private set; }
        public RelayCommand UploadFileCommand { get; private set; }
        public RelayCommand<CustomClientGroupFileInfo> DeleteFileCommand { get; private set; }
        #endregion

        #region 逻辑方法
        private void OnDownloadFile(CustomClientGroupFileInfo file)
        {
            if (file != null)
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Object userState = new Object();
                    // Only the file name part of the stored name is used, so the file lands
                    // directly in the chosen folder.
                    string path = folderDialog.SelectedPath + "\\" + Path.GetFileName(file.FileName);

                    if (File.Exists(path))
                    {
                        Console.WriteLine("\n\n\n\n\n***************发现重名文件：" + path);
                        // An existing file is never overwritten; a numbered name is chosen
                        // instead.
                        path = ReNameRepeatFile(path);
                        Console.WriteLine("*******************新文件名：" + path);
                    }

                    // The handler is attached before the task is added to the shared transfer
                    // list, whose view model is fetched from the factory with true.
                    GroupDownloadTask task = ServerHelper.ClientManager.CreateGroupDownloadFileTask(file,path, userState);
                    task.PropertyChanged += downloadTask_PropertyChanged;
                    ViewModelFactory.GetViewModel<GroupFileTransferUcVM>(true).GroupDownLoades.Add(task);
                }
            }
        }

        /// <summary>
        /// 创建新的不重复的文件名
        /// </summary>
        /// <param name="path">重复的旧文件名</param>
        /// <returns></returns>
        private string ReNameRepeatFile(string path)
        {
            string newPath = path;
            int dotIndex = path.LastIndexOf('.');
            // When there is no dot, or the last dot comes before the last backslash, the number
            // goes at the end. Example: C:\d\a.txt becomes C:\d\a (1).txt, or a (2).txt if that
            // exists too; C:\v.1\readme becomes C:\v.1\readme (1).
            if (dotIndex <= path.LastIndexOf('\\'))
                dotIndex = path.Length;
            // Tries suffixes 1 to 999; if all of them exist, the original path is returned
            // unchanged.
            for (int i = 1; i < 1000; i++)
            {
                if (!File.Exists(path.Insert(dotIndex, " (" + i + ")")))
                {
                    newPath = path.Insert(dotIndex, " (" + i + ")");
                    break;
                }
            }
            return newPath;
        }
        private void OnDeleteFile(CustomClientGroupFileInfo file)
        {
            if (file != null)
            {
                try
                {
                    CustomDialogResult result = ShowHelper.MessageBoxDialog("确认", "确定删除文件吗？", MsgBoxBtn.OkCancel);
                    if (result == CustomDialogResult.OK)
                    {
                        ErrorCode code = ServerHelper.ClientManager.DeleteGroupFile(file);
                        if (code != ErrorCode.Success)
                        {
                            ShowHelper.MessageBoxDialog("提示：", EnumMapping.ErrorCodeToStr(code), MsgBoxBtn.Ok);
                        }
                        // The list is reloaded whether the delete succeeded or not.
                        LoadFiles();
                    }
                }
                catch (Exception ex)
                {	
                    ShowHelper.MessageBoxDialog("异常：", ex.Message, MsgBoxBtn.Ok);
                }
            }
        }

        private void OnUploadFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] names = openFileDialog.FileNames;

                for (int i = 0; i < names.Count(); i++)
                {
                    // Each selected file gets its own upload task for this group, in selection
                    // order.
                    GroupUploadTask task = ServerHelper.ClientManager.CreateGroupUploadFileTask(names[i], groupInfo.GroupID, new Object());
                    task.PropertyChanged += uploadTask_PropertyChanged;
                    ViewModelFactory.GetViewModel<GroupFileTransferUcVM>(true).GroupUpLoades.Add(task);
                }
            }

        }

        void uploadTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GroupUploadTask task = sender as GroupUploadTask;
            if (task == null)
                return;
            // Only TaskState changes are acted on. Dispatcher.Invoke runs the dialog and the
            // reload on the UI thread, which owns them.
            if (e.PropertyName == "TaskState")
            {
                if (task.TaskState == TaskState.Success)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowHelper.MessageBoxDialog("提示：", "上传成功", MsgBoxBtn.Ok);
                        // UserID is set on the task's file info before LoadFiles; the reloaded
                        // list itself comes from the server.
                        task.FileInfo.UserID = ServerHelper.UserId;
                        LoadFiles();
                    }));
                }
                else if (task.TaskState == TaskState.Error)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // For Error, the task's Exception supplies the message and stack trace
                        // shown.
                        ShowHelper.MessageBoxDialog("提示：", task.Exception.Message + "\n\n堆栈:\n" + task.Exception.StackTrace, MsgBoxBtn.Ok);

                    }));
                }
            }
        }

        void downloadTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GroupDownloadTask task = sender as GroupDownloadTask;
            if (task == null)
                return;

            if (e.PropertyName == "TaskState")
            {
                if (task.TaskState == TaskState.Success)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // A finished download only shows a message; the file list is not reloaded.
                        ShowHelper.MessageBoxDialog("提示：", "成功", MsgBoxBtn.Ok);

                    }));


                }
                else if (task.TaskState == TaskState.Error)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowHelper.MessageBoxDialog("提示：", task.Exception.Message + "\n\n堆栈:\n" + task.Exception.StackTrace, MsgBoxBtn.Ok);

                    }));
                }
            }
        }
        #endregion
    }
}
