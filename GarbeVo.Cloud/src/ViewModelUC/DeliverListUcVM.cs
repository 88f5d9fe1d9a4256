/*
 * Drives the transfer list view: the upload, download and finished-transfer lists come from
 * ServerHelper.Server, along with commands to cancel, retry and clear them. Cancelling calls
 * Cancel on a task unless it has failed, then removes the item from its queue. Retry sends a
 * failed task again through MainViewUcVM and then removes the old entry. CollectionChanged
 * handlers on both queues switch the cancel-all buttons between Visible and Hidden as the queues
 * fill and empty. Bulk actions loop over a copied list, and changes to DownloadQueue and
 * TransferFinishList are made inside locks on those collections.
 */
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GPClient;
using GPClient.Entity;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Animation;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 传送列表用的VM
    /// </summary>
    public class DeliverListUcVM : CustomViewModel
    {
        /// <summary>
        /// Holds both UploadTask items and pending UpLoadFileInfo items; the cancel methods treat
        /// every entry that is not an UploadTask as an UpLoadFileInfo.
        /// </summary>
        private ObservableCollection<object> upLoadTaskList;
        /// <summary>
        /// Set by the view to the selected rows; the parameterless cancel methods copy it before
        /// looping.
        /// </summary>
        private ObservableCollection<object> uploadSelectedItems;
        private ObservableCollection<object> downloadSelectedItems;
        private MainViewUcVM mainViewVM;
        private ObservableCollection<object> downLoadList;
        private ObservableCollection<TaskFinish> finishTaskList;
        /// <summary>
        /// These field defaults only matter until the constructor runs. After that the values are
        /// Visible or Hidden, and Hidden still takes layout space while Collapsed does not.
        /// </summary>
        private Visibility cancelUploadIsEnable = Visibility.Collapsed;
        private Visibility downloadVisibility = Visibility.Collapsed;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DeliverListUcVM()
        {
          
            CancelUpLoadCommand = new RelayCommand<object>(OnCancelUpLoad);
            RetryUpLoadCommand = new RelayCommand<object>(OnRetryUpLoad);
            RemoveFinishCommand = new RelayCommand<object>(OnRemoveFinish);

            RetryDownloadCommand = new RelayCommand<object>(OnRetryDownload);
            CancelDownloadCommand = new RelayCommand<object>(OnCancelDownload);
            DoubleClickCommand = new RelayCommand<object>(OnDoubleClickCommand);
            // The method group resolves to the parameterless OnCancelDownload overload, which
            // cancels the selected rows. The same holds for OnCancelUpLoad two lines below.
            CancelDownloadItemsCommand = new RelayCommand(OnCancelDownload);
            ClearFinishListCommand = new RelayCommand(OnClear);
            CancelUploadItemsCommand = new RelayCommand(OnCancelUpLoad);

            UpLoadTaskList = ServerHelper.Server.UploadQueue;
          
           
            DownLoadList = ServerHelper.Server.DownloadQueue;
            FinishTaskList = ServerHelper.Server.TransferFinishList;
            // Used by cancel and retry to reach uploadFiles, downFileList and the upload and
            // download methods.
            MainViewVM = ViewModelFactory.GetViewModel<MainViewUcVM>(true);

            // The handlers keep the cancel-all buttons in step with later queue changes. The
            // checks just below set the starting state, because CollectionChanged only fires for
            // changes made after subscribing.
            ServerHelper.Server.DownloadQueue.CollectionChanged +=new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DownloadQueue_CollectionChanged);
            ServerHelper.Server.UploadQueue.CollectionChanged +=new System.Collections.Specialized.NotifyCollectionChangedEventHandler(UploadQueue_CollectionChanged);


            CancelDownloadAllCommand = new RelayCommand(OnCancelDownloadAll);
            CancelUploadAllCommand = new RelayCommand(OnCancelUploadAll);
            if (ServerHelper.Server.UploadQueue.Count > 0)
            {
                CancelUploadIsEnable = Visibility.Visible;
            }
            else
            {
                CancelUploadIsEnable = Visibility.Hidden;
            }
            if (ServerHelper.Server.DownloadQueue.Count > 0)
            {
                DownloadVisibility = Visibility.Visible;
            }
            else
            {
                DownloadVisibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Only the count is read, so an add, remove, reset or move all lead to the same recheck.
        /// Example: removing the last task makes Count 0 and hides the button.
        /// </summary>
        void DownloadQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ServerHelper.Server.DownloadQueue.Count > 0)
            {
                DownloadVisibility = Visibility.Visible;
            }
            else
            {
                DownloadVisibility = Visibility.Hidden;
            }
        }

        void UploadQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ServerHelper.Server.UploadQueue.Count > 0)
            {
                CancelUploadIsEnable = Visibility.Visible;
            }
            else
            {
                CancelUploadIsEnable = Visibility.Hidden;
            }
        }

        #region 属性
        /// <summary>
        /// 上传任务表
        /// </summary>
        public ObservableCollection<object> UpLoadTaskList
        {
            get { return upLoadTaskList; }
            set { upLoadTaskList = value; RaisePropertyChanged("UpLoadTaskList"); }
        }

        /// <summary>
        /// 获取或设置 选中的上传文件列表
        /// </summary>
        public ObservableCollection<object> UploadSelectedItems { get { return this.uploadSelectedItems; } set { this.uploadSelectedItems = value; this.RaisePropertyChanged("UploadSelectedItems"); } }

        /// <summary>
        /// 获取或设置 选中的下载文件列表
        /// </summary>
        public ObservableCollection<object> DownloadSelectedItems { get { return this.downloadSelectedItems; } set { this.downloadSelectedItems = value; this.RaisePropertyChanged("DownloadSelectedItems"); } }

        /// <summary>
        /// 主窗口的Vm
        /// </summary>
        public MainViewUcVM MainViewVM
        {
            get { return this.mainViewVM; }
            set { this.mainViewVM = value; this.RaisePropertyChanged("MainViewVM"); }
        }

        /// <summary>
        /// 获取或设置 下载文件列表
        /// </summary>
        public ObservableCollection<object> DownLoadList
        {
            get { return this.downLoadList; }
            set { this.downLoadList = value; this.RaisePropertyChanged("DownLoadList"); }
        }

        /// <summary>
        /// 获取或设置 完成的文件列表
        /// </summary>
        public ObservableCollection<TaskFinish> FinishTaskList
        {
            get { return this.finishTaskList; }
            set { this.finishTaskList = value; this.RaisePropertyChanged("FinishTaskList"); }
        }

        /// <summary>
        /// 上传整个列表的取消按钮是否可用
        /// </summary>
        public Visibility CancelUploadIsEnable
        {
            get { return cancelUploadIsEnable; }
            set { 
                cancelUploadIsEnable = value;
                this.RaisePropertyChanged("CancelUploadIsEnable");
            }
        }


        /// <summary>
        /// 下载列表上取消显示
        /// </summary>
        public Visibility DownloadVisibility
        {
            get
            {
                return downloadVisibility;
            }
            set
            {
                downloadVisibility = value;
                
                this.RaisePropertyChanged("DownloadVisibility");
            }
        }
        #endregion


        #region 命令
        /// <summary>
        /// 取消上传文件的Command
        /// </summary>
        public RelayCommand<object> CancelUpLoadCommand { get; private set; }

        /// <summary>
        /// 重试上传文件的Command
        /// </summary>
        public RelayCommand<object> RetryUpLoadCommand { get; private set; }

        /// <summary>
        /// 移除完成文件的command
        /// </summary>
        public RelayCommand<object> RemoveFinishCommand { get; private set; }

        /// <summary>
        /// 重试下载文件Command
        /// </summary>
        public RelayCommand<object> RetryDownloadCommand { get; private set; }

        /// <summary>
        /// 取消下载文件Command
        /// </summary>
        public RelayCommand<object> CancelDownloadCommand { get; private set; }

        /// <summary>
        /// 双击Command
        /// </summary>
        public RelayCommand<object> DoubleClickCommand { get; private set; }

        /// <summary>
        /// 清空完成列表的Command
        /// </summary>
        public RelayCommand ClearFinishListCommand { get; private set; }

        /// <summary>
        /// 上传列表取消所有文件的Command
        /// </summary>
        public RelayCommand CancelUploadItemsCommand { get; private set; }

        /// <summary>
        /// 下载列表取消所有下载的Command
        /// </summary>
        public RelayCommand CancelDownloadItemsCommand { get; private set; }

        /// <summary>
        /// 取消下载
        /// </summary>
        public RelayCommand CancelDownloadAllCommand { get; private set; }

        /// <summary>
        /// 取消上传
        /// </summary>
        public RelayCommand CancelUploadAllCommand { get; private set; }
        #endregion

        #region 方法
        /// <summary>
        /// 清空完成列表
        /// </summary>
        private void OnClear()
        {
            // Cancel or a closed dialog (None) keeps the list. OK with the box ticked also deletes
            // every downloaded file the list records; plain OK clears only the records.
            var result = ShowHelper.MessageBoxDialogWithCheckBox("提示", "您确定要清空完成列表吗？", "", MsgBoxBtn.OkCancel, true, false);
            if (result == CheckBoxDialogResult.Cancel || result == CheckBoxDialogResult.None)
            {
                return;
            }
            else if (result == CheckBoxDialogResult.OKWithChecked)
            {
                DeleteDownLoadFinishTaskListFile(false);
               
            }
            else if (result == CheckBoxDialogResult.OK)
            {
                
                // Both FinishTaskList and the server's TransferFinishList are cleared, the second
                // under a lock on it.
                FinishTaskList.Clear();
                lock (ServerHelper.Server.TransferFinishList)
                {
                    ServerHelper.Server.TransferFinishList.Clear();
                }
            }
        }

        /// <summary>
        /// 删除下载文件
        /// </summary>
        /// <param name="onlyThisTime"></param>
        public void DeleteDownLoadFinishTaskListFile(bool onlyThisTime)
        {
            // File.Delete throws on a bad path or a locked file. Such a file is left on disk and
            // the loop goes on, so the list is still cleared.
            foreach (var task in FinishTaskList)
            {
                // ToUpper makes the match case-insensitive. Files named by upload records are
                // never deleted.
                if (task.UpOrDown.ToUpper() == "DOWN")
                {
                    if (onlyThisTime)
                    {
                        // With onlyThisTime, only downloads that finished strictly after
                        // ConstDefine.LoginTime are deleted. Older ones keep their files but still
                        // lose their records when the lists are cleared below.
                        if (task.FinishTime > ConstDefine.LoginTime)
                        {
                            try { File.Delete(task.FilePath); } catch (Exception) { }
                        }

                    }
                    else
                    {
                        try { File.Delete(task.FilePath); } catch (Exception) { }
                    }
                }
            }
            FinishTaskList.Clear();
            lock (ServerHelper.Server.TransferFinishList)
            {
                ServerHelper.Server.TransferFinishList.Clear();
            }

        }

        /// <summary>
        /// 本次登录中是否有文件下载
        /// </summary>
        /// <returns></returns>
        public bool HavaFileDownInThisLogin()
        {
            // Returns true at the first download record that finished after ConstDefine.LoginTime.
            // An empty list, or a list with only older or upload records, gives false.
            bool haveFile = false;
            foreach (var task in FinishTaskList)
            {
                if (task.UpOrDown.ToUpper() == "DOWN")
                {
                    if (task.FinishTime > ConstDefine.LoginTime)
                    {
                        return true;
                    }


                }
            }
            return haveFile;
        }

        /// <summary>
        /// 取消单个上传文件
        /// </summary>
        /// <param name="obj"></param>
        private void OnCancelUpLoad(object obj)
        {
            // A failed task is not cancelled again, only removed. An entry that is not an
            // UploadTask is taken as an UpLoadFileInfo and dropped from MainViewVM.uploadFiles.
            var upTask = obj as UploadTask;
            if (upTask != null)
            {
                if(upTask.TaskState!=TaskState.Failed)
                {
                    ((UploadTask)obj).Cancel();
                }
            }
            else
            {
                MainViewVM.uploadFiles.Remove((UpLoadFileInfo)obj);
                Console.WriteLine("************************************移除" + (((UpLoadFileInfo)obj).LocalFile.Name) + "\n");
            }
            // The entry is removed in every case: cancelled, already failed or still pending.
            lock (ServerHelper.Server.UploadQueue)
            {
                ServerHelper.Server.UploadQueue.Remove(obj);
                
            }
        }

        /// <summary>
        /// 重试上传
        /// </summary>
        /// <param name="obj"></param>
        private void OnRetryUpLoad(object obj)
        {
            // Only a failed UploadTask is retried; anything else is ignored.
            var upTask = obj as UploadTask;
            if (upTask != null)
            {
                if(upTask.TaskState==TaskState.Failed)
                {
                    // The file is queued again into the folder currently open in cloudDiskVM,
                    // which is read at retry time.
                    MainViewVM.DoUploaadFile(new string[] { upTask.FilePath }, new string[] { }, MainViewVM.cloudDiskVM.CurrentFolder, true);

                    // The old entry is removed after the new upload is queued. Since it is Failed,
                    // OnCancelUpLoad removes it without calling Cancel.
                    OnCancelUpLoad(obj);
                }
            }
        }

        /// <summary>
        /// 重试下载
        /// </summary>
        /// <param name="obj"></param>
        private void OnRetryDownload(object obj)
        {
            // Any exception in the lookup or the re-download ends the retry without a message.
            try
            {
                var downTask = obj as DownloadTask;
                if (downTask != null)
                {
                    if(downTask.TaskState==TaskState.Failed)
                    {
                        // The failed task is matched to its DownLoadFileInfo by local path. The
                        // break stops at the first match, so only one entry is downloaded again.
                        foreach (var task in MainViewVM.downFileList)
                        {
                            if (task.LocalPath == downTask.FilePath)
                            {
                                MainViewVM.DownloadFiles(task.LocalPath, new DownLoadFileInfo[] { task });

                                // The failed task is removed from DownloadQueue. Because it is
                                // Failed, it is not cancelled and its item state is not reset.
                                OnCancelDownload(obj);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        private void OnCancelUpLoad()
        {
            // The loop runs over a copy, so it is unaffected if removing items from the queue
            // changes the bound selection. A null UploadSelectedItems makes the List constructor
            // throw ArgumentNullException.
            IList<object> selectedItems = new List<object>(UploadSelectedItems);
            
            foreach (var obj in selectedItems)
            {
                var upTask = obj as UploadTask;
                if (upTask != null)
                {
                    if (upTask.TaskState != TaskState.Failed)
                    {
                        ((UploadTask)obj).Cancel();
                    }
                }
                else
                {
                    MainViewVM.uploadFiles.Remove((UpLoadFileInfo)obj);
                    Console.WriteLine("************************************移除" + (((UpLoadFileInfo)obj).LocalFile.Name) + "\n");
                }
                ServerHelper.Server.UploadQueue.Remove(obj); 
            }

  
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        private void OnCancelUploadAll()
        {
            // Cancel or a closed dialog leaves every upload as it is.
            var result = ShowHelper.MessageBoxDialog("提示", "您确定要取消所有上传吗？", MsgBoxBtn.OkCancel, true, false);
            if (result == CustomDialogResult.Cancel || result == CustomDialogResult.None)
            {
                return;
            }

            // The queue is copied because removing from an ObservableCollection while enumerating
            // it throws InvalidOperationException.
            IList<object> queuedItems = new List<object>(ServerHelper.Server.UploadQueue);
           
            foreach (var obj in queuedItems)
            {
                var upTask = obj as UploadTask;
                if (upTask != null)
                {
                    if (upTask.TaskState != TaskState.Failed)
                    {
                        ((UploadTask)obj).Cancel();
                    }
                }
                else
                {
                    MainViewVM.uploadFiles.Remove((UpLoadFileInfo)obj);
                    Console.WriteLine("************************************移除" + (((UpLoadFileInfo)obj).LocalFile.Name) + "\n");
                }
                ServerHelper.Server.UploadQueue.Remove(obj);
                
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        private void OnCancelDownloadAll()
        {
            // The lock is reentrant on the same thread, so the nested lock in
            // OnCancelDownload(object) does not block here.
            lock (ServerHelper.Server.DownloadQueue)
            {
                // Each task is cancelled and its item state reset, as in the single-item cancel.
                IList<object> queuedItems = new List<object>(ServerHelper.Server.DownloadQueue);
                foreach (var obj in queuedItems)
                {
                    OnCancelDownload(obj);
                }
            }
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        private void OnCancelDownload()
        {
            lock (ServerHelper.Server.DownloadQueue)
            {
                // Reads the field, not the property. A null selection makes the List constructor
                // throw.
                IList<object> selectedItems = new List<object>(downloadSelectedItems);
                foreach (var obj in selectedItems)
                {
                    OnCancelDownload(obj);
                }
            }
        }

        #region 根据ID取消下载任务
        /// <summary>
        /// Cancels at most one queued download, the first whose FileInfo.ID equals ID. An ID that
        /// is not in the queue changes nothing.
        /// </summary>
        public void CancelTaskByID(long ID)
        {
            lock (ServerHelper.Server.DownloadQueue)
            {
                IList<object> downloadQueue = ServerHelper.Server.DownloadQueue;
                foreach (var obj in downloadQueue)
                {
                    try
                    {
                        // An entry that is not a DownloadTask, or whose FileInfo is null,
                        // throws here. The catch then ends the whole search, so IDs
                        // after it are never checked.
                        if (((DownloadTask)obj).FileInfo.ID == ID)
                        {
                            // The break right after removal is needed, because continuing the
                            // foreach over the changed live queue would throw
                            // InvalidOperationException.
                            OnCancelDownload(obj);
                            break;
                        }
                    }
                    catch (Exception)
                    {

                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="obj"></param>
        private void OnCancelDownload(object obj)
        {
            // A task that has not failed is cancelled and its FileInfo returned to
            // ItemState.NormalState. Failed tasks and objects that are not DownloadTask are only
            // removed.
            var downTask = obj as DownloadTask;
            if (downTask != null)
            {
                if(downTask.TaskState!=TaskState.Failed)
                {
                    ((DownloadTask)obj).Cancel();
                    downTask.FileInfo.CurrentState = ItemState.NormalState;
                }
            }
            // Remove on an item no longer in the queue returns false and changes nothing, so
            // cancelling the same item twice has no further effect.
            lock (ServerHelper.Server.DownloadQueue)
            {
                ServerHelper.Server.DownloadQueue.Remove(obj);
            }
        }

        /// <summary>
        /// 删除完成任务
        /// </summary>
        /// <param name="obj"></param>
        private void OnRemoveFinish(object obj)
        {
            // Download records are confirmed with a checkbox dialog, and upload records with a
            // plain one.
            var task = obj as TaskFinish;
            if (task.UpOrDown.ToUpper() == "DOWN")
            {
                var reuslt = ShowHelper.MessageBoxDialogWithCheckBox("确认", "您确认删除当前记录吗？", "", MsgBoxBtn.OkCancel, false, false);
                // When the box is ticked, the downloaded file is deleted and then the record is
                // removed. Plain OK removes the record only, and any other result does nothing.
                if (reuslt == CheckBoxDialogResult.OKWithChecked)
                {
                    // A locked file or a removed folder is left as it is; the record still goes.
                    try { File.Delete(task.FilePath); } catch (Exception) { }
                    lock (ServerHelper.Server.TransferFinishList)
                    {
                        // The record is removed from the server's TransferFinishList under a lock
                        // on that list.
                        ServerHelper.Server.TransferFinishList.Remove(task);
                    }

                }
                else if (reuslt == CheckBoxDialogResult.OK)
                {
                    lock (ServerHelper.Server.TransferFinishList)
                    {
                        ServerHelper.Server.TransferFinishList.Remove(task);
                    }


                }
            }
            else if (task.UpOrDown.ToUpper() == "UP")
            {
                // Upload records have no file to delete here. OK removes the record, and any other
                // result keeps it.
                var result = ShowHelper.MessageBoxDialog("确认", "您确认删除当前记录吗？", MsgBoxBtn.OkCancel, false, false);
                if (result == CustomDialogResult.Cancel || result == CustomDialogResult.None)
                {
                    return;
                }
                else if (result == CustomDialogResult.OK)
                {
                    lock (ServerHelper.Server.TransferFinishList)
                    {
                        ServerHelper.Server.TransferFinishList.Remove(task);
                    }
                }

            }



        }



        /// <summary>
        /// 双击command
        /// </summary>
        /// <param name="obj"></param>
        private void OnDoubleClickCommand(object obj)
        {
            MessageBox.Show("56");
        }

        #endregion
    }
}
