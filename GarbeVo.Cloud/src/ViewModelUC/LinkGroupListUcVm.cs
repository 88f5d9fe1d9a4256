/*
 * Loads and manages the list of chat groups the signed-in user belongs to. OnLoad fetches the
 * groups from ServerHelper.ClientManager, requests the middle and small avatar for each group,
 * then publishes the list through the WPF dispatcher and requests system messages. Update runs
 * OnLoad on a new background thread. SelectedGroup is the shared state behind the talk, group-info
 * and exit commands, and each of them returns early when it is null. A successful exit removes the
 * group from GroupInfos in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GarbeVo.Cloud.Common;
using GPClient.Entity;
using GPProtocol.Entity;
using GarbeVo.Cloud.UserControls;
using System.Windows;
using GarbeVo.Cloud.UserControls.Group;
using GPProtocol;
using System.Threading;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    public class LinkGroupListUcVm : CustomViewModel
    {
        /// <summary>
        /// The setter replaces the whole collection, so each load rebinds the view; only
        /// OnExitGroup changes the items of an existing collection.
        /// </summary>
        ObservableCollection<ClientGroupInfo> groupInfos;
        public ObservableCollection<ClientGroupInfo> GroupInfos
        {
            get { return groupInfos; }
            set { groupInfos = value; RaisePropertyChanged("GroupInfos"); }
        }

        /// <summary>
        /// Null means no group is selected; OnGroupInfo, OnStarTalk and OnExitGroup all check for
        /// null before reading it.
        /// </summary>
        ClientGroupInfo selectedGroup;

        public ClientGroupInfo SelectedGroup
        {
            get { return selectedGroup; }
            set { selectedGroup = value; RaisePropertyChanged("SelectedGroup"); }
        }



        /// <summary>
        /// 开始群会话
        /// </summary>
        public RelayCommand StarTalkCommand { get; private set; }

        /// <summary>
        /// 创建群组命令
        /// </summary>
        public RelayCommand<object> CreatGroupCommand { get; private set; }

        /// <summary>
        /// 查看群消息
        /// </summary>
        public RelayCommand LookGroupSysMessage { get; private set; }

        /// <summary>
        /// 查找
        /// </summary>
        public RelayCommand SeacherCommand { get; private set; }

        /// <summary>
        /// 群资料
        /// </summary>
        public RelayCommand GroupInfoCommand { get; private set; }

        /// <summary>
        /// 退出群组
        /// </summary>
        public RelayCommand ExitGroupCommand { get; private set; }

        //查看群消息
        private void LookGroupMessage()
        {
            ShowHelper.ShowDialogUc<GroupSysMessage>("群消息", null, true);
        }

        //查找   
        private void OnSeacher()
        {
            ShowHelper.ShowDialogUc<UserControls.SeacherIdUC>("查找", null);
        }

        /// <summary>
        /// Only wires commands; the group list stays null until OnLoad runs, either through the
        /// base view model or through Update.
        /// </summary>
        public LinkGroupListUcVm()
        {
            StarTalkCommand = new RelayCommand(OnStarTalk);
            CreatGroupCommand = new RelayCommand<object>(OnCreatGroup);
            GroupInfoCommand = new RelayCommand(OnGroupInfo);
            SeacherCommand = new RelayCommand(OnSeacher);
            ExitGroupCommand = new RelayCommand(OnExitGroup);
            LookGroupSysMessage = new RelayCommand(LookGroupMessage);
        }

        protected override void OnLoad()
        {
            IsLoading = true;
            // The group fetch, avatar downloads and system-message request run on the calling
            // worker thread (the load command's pool thread or Update's thread). Only the list,
            // the error dialog and the talk pane go to the UI dispatcher.
            {
                List<ClientGroupInfo> groups;
                // groups is read only when the call returns Success; on any other code the error
                // text is shown and the old GroupInfos stays.
                ErrorCode res = ServerHelper.ClientManager.GetGroupList(out groups);
                //获取群信息列表
                if (res == ErrorCode.Success)
                {
                    //预下载群头像
                    foreach (var group in groups)
                    {
                        // Two download requests per group are made one after another on this
                        // thread, so for three groups six calls finish before the list is
                        // published.
                        ServerHelper.Server.DownloadGrouprHeader(group.GroupID, PreviewType.Middle);
                        ServerHelper.Server.DownloadGrouprHeader(group.GroupID, PreviewType.Small);
                    }

                    // Invoke waits until the new collection has been created and assigned on the
                    // UI thread before the worker moves on.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => GroupInfos = new ObservableCollection<ClientGroupInfo>(groups)));
                }
                else
                {
                    // BeginInvoke does not wait for the error dialog to close, so the
                    // system-message request below still runs after a failed fetch.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowHelper.MessageBoxDialog("错误", res.ToString(), MsgBoxBtn.Ok)));
                }

                //获取群系统消息
                ServerHelper.Server.GetSystemMessgae();
                // Queued after the list; OnStarTalk does nothing unless a group is already
                // selected.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(OnStarTalk));
            }

            // Reset when the worker's own steps end; the dialog and talk pane queued with
            // BeginInvoke may not have run yet.
            IsLoading = false;
        }

        public void Update()
        {
            //主界面加载时开启并启动线程
            //用于更新联系人及群头像
            Thread thread = new Thread(() => { OnLoad(); }) { IsBackground = true };
            // Each call starts its own thread, so two Update calls made close together can run two
            // loads at the same time.
            thread.Start();
        }

        /// <summary>
        /// 显示群资料
        /// </summary>
        public void OnGroupInfo()
        {


            //显示用户详细资料
            if (SelectedGroup == null)
            {
                return;
            }
            // The dialog receives the group object and its ID as a string, in that order.
            object[] args = new object[] 
                    { 
                        selectedGroup, 
                        selectedGroup.GroupID.ToString() 
                    };
            ShowHelper.ShowDialogUc<GroupInfoUC>
            (selectedGroup.GroupName, args);
        }

        /// <summary>
        /// 开始群会话
        /// </summary>
        private void OnStarTalk()
        {
            if (SelectedGroup == null)
            {
                return;
            }
            object[] args = new object[] 
                    { 
                        SelectedGroup, 
                        SelectedGroup.GroupID.ToString() 
                    };
            // The talk pane is keyed by the group ID as a string.
            ShowHelper.ShowGroupTalkUC(SelectedGroup.GroupID.ToString(), SelectedGroup);
        }

        private void OnCreatGroup(object obj)
        {
            ShowHelper.ShowDialogUc<CreatGroupUc>("创建群组", null);
        }

        private void OnExitGroup()
        {
            if (selectedGroup == null)
            {
                return;
            }
            // The confirmation is modal, and only OK leads to the server call.
            CustomDialogResult result = ShowHelper.MessageBoxDialog("提示", "您确定要退出“" + selectedGroup.GroupName + "”该群组吗？", MsgBoxBtn.OkCancel, true);
            if (result == CustomDialogResult.OK)
            {
                try
                {
                    // A thrown exception shows the same failure message as a non-Success code, but
                    // only the error code is also written to the console.
                    ErrorCode res = ServerHelper.ClientManager.ExitGroup(selectedGroup.GroupID);
                    if (res == ErrorCode.Success)
                    {
                        // Removes the same instance that is selected, which is the one the list
                        // holds.
                        GroupInfos.Remove(selectedGroup);
                    }
                    else
                    {
                        ShowHelper.MessageBoxDialog("提示", "退出群组失败", MsgBoxBtn.Ok);
                        Console.WriteLine("退群失败：\t" + res.ToString());
                    }
                }
                catch { ShowHelper.MessageBoxDialog("提示", "退出群组失败", MsgBoxBtn.Ok); }
            }
        }
    }
}
