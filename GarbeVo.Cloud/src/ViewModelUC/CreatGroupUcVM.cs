/*
 * Collects the fields of a new group and its cloud choices, then submits them to the server. The
 * bound properties and VerTypeCommand fill private fields. OnAddServerCommand replaces
 * ServerTypeList with the picks from a ServerTypeUC dialog, and ReMoverServerCommand drops single
 * entries. CreateGroupCommand checks the cloud count and the name, copies the fields into a
 * ClientGroupInfo, turns each BindClientServerInfo entry into a ClientServerInfo and calls
 * ServerHelper.ClientManager.CreateGroup. On success the group list view model is refreshed and
 * this view closes; error codes and exceptions go to message dialogs.
 */
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.UserControls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;
using System.Collections.Generic;
using System.Linq;
using GPClient.Entity;
using GalaSoft.MvvmLight;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 创建群
    /// </summary>
    public class CreatGroupUcVm : CustomViewModel
    {
        /// <summary>
        /// Holds default(GroupVerType) until VerTypeCommand runs, and OnCreateGroup sends whatever
        /// value is here.
        /// </summary>
        private GroupVerType verType;//受理方式
        /// <summary>
        /// Typed as object because the picker hands back both public and private entries; only
        /// BindClientServerInfo entries reach the server request.
        /// </summary>
        private ObservableCollection<object> _serverTypeList;//多云选择列表
        private string _groupName;
        private int _groupTypeSelectedIndex = 0; 
        /// <summary>
        /// The text fields start as empty strings rather than null, so a field the user leaves
        /// blank is sent as empty text.
        /// </summary>
        private string _activationCode = "";
        private string _groupDesc = "";
        private string _verificationDesc = "";

        public CreatGroupUcVm()
        {
            //创建活动
            CreateGroupCommand = new RelayCommand<GroupType>(OnCreateGroup);
            //受理方式
            VerTypeCommand = new RelayCommand<string>(OnVerType);
            // Created here so OnCreateGroup and OnAddServerCommand can use Count, Clear and Insert
            // without a null check, unless a binding later sets the property to null.
            ServerTypeList=new ObservableCollection<object>();
            AddServerCommand=new RelayCommand(OnAddServerCommand);
            ReMoverServerCommand=new RelayCommand<object>(OnReMoverServer);
        }


        /// <summary>
        /// 创建活动Command
        /// </summary>
        public RelayCommand<GroupType> CreateGroupCommand { get; private set; }

        /// <summary>
        /// 验证类型命令
        /// </summary>
        public RelayCommand<string> VerTypeCommand { get; private set; }

        /// <summary>
        /// 添加服务器command
        /// </summary>
        public RelayCommand AddServerCommand { get; private set; }

        /// <summary>
        /// 移除服务器command
        /// </summary>
        public RelayCommand<object> ReMoverServerCommand{ get; private set; }

        /// <summary>
        /// 创建群
        /// </summary>
        /// <param name="type"></param>
        private void OnCreateGroup(GroupType type)
        {
            // The count covers every entry in ServerTypeList, whatever its type, while only
            // BindClientServerInfo entries become servers below.
            if (ServerTypeList.Count < ConstDefine.MinCloud)
            {
                ShowHelper.MessageBoxDialog("提示", "请至少选择" + ConstDefine.MinCloud + "个云", MsgBoxBtn.Ok, false, false);
                return;
            }
            // A missing, empty or blank name is rejected here.
            if (string.IsNullOrWhiteSpace(_groupName))
            {
                ShowHelper.MessageBoxDialog("提示：", "请输入群组名称", MsgBoxBtn.Ok, false, false);
                return;
            }

            var creatGroup = new ClientGroupInfo();
            creatGroup.ActivationCode = this._activationCode;
            creatGroup.GroupName = _groupName;
            creatGroup.VerQuestion = _verificationDesc;
            creatGroup.GroupDescription = _groupDesc;
            // The group type comes from the command parameter, not from GroupTypeSelectedIndex.
            creatGroup.GroupType = type;
            creatGroup.GroupVerType = verType;

            long groupID;
            List<ClientServerInfo> servers = new List<ClientServerInfo>();
            // Only the ServerType of each bound entry is copied into the request; entries of other
            // types are skipped.
            foreach (var entry in ServerTypeList)
            {
                if (entry is BindClientServerInfo)
                {
                    var server = new ClientServerInfo();
                    server.ServerType = ((BindClientServerInfo)(entry)).ServerType;
                    servers.Add(server);
                }
            }

            try
            {
                // groupID is read only when the call returns Success.
                ErrorCode code = ServerHelper.ClientManager.CreateGroup(creatGroup, servers, out groupID);

                if (code == ErrorCode.Success)
                {
                    // This inner try keeps failures in the refresh or the close from reaching the
                    // outer catch, so they show as a plain message box and not as a creation
                    // error.
                    try
                    {
                        creatGroup.GroupID = groupID;
                        // Refreshes the group list so the new group appears there before this view
                        // closes.
                        ViewModelFactory.GetViewModel<LinkGroupListUcVm>(true).Update();
                        OnClose(this);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("程序异常。\r\n" + e.Message);
                    }
                }
                else
                {
                    // A non-success code is shown by its enum name, and the view stays open so the
                    // user can change the input and try again.
                    ShowHelper.MessageBoxDialog("创建错误", code.ToString(), MsgBoxBtn.Ok, false, false);
                }
            }
            catch (Exception e)
            {
                // Covers exceptions thrown by CreateGroup itself and shows the stack trace
                // followed by the message.
                ShowHelper.MessageBoxDialog("创建异常：", e.StackTrace + "\n" + e.Message, MsgBoxBtn.Ok, false, false);
            }
        }
        /// <summary>
        /// Opens the cloud picker. The list is replaced only when the picker returns a
        /// ServerTypeUcVM, so a null result keeps the current choice.
        /// </summary>
        private void OnAddServerCommand()
        {
            object obj;
            ShowHelper.ShowOkCancleUC<ServerTypeUC>("选择多云环境", MsgBoxBtn.Ok, out obj, false, null, false);
            if (obj != null&&obj is ServerTypeUcVM)
            {
                // The list is cleared first, so the picker's selection replaces earlier picks
                // rather than adding to them.
                ServerTypeList.Clear();
                var publicList = ((ServerTypeUcVM)obj).SelectedPublicList;
                var privateList = ((ServerTypeUcVM)obj).SelectedPrivateList;
                // Walking each list backward while inserting at index 0 keeps that list's own
                // order, and the private list, handled second, ends up in front. Example: public
                // [A, B] gives [A, B], then private [C, D] gives [C, D, A, B]. Contains skips an
                // entry that is already present, so a private entry equal to a public one keeps
                // its public position.
                for (int i = publicList.Count - 1; i >= 0; i--)
                {
                    if (!this.ServerTypeList.Contains(publicList[i]))
                    {
                        this.ServerTypeList.Insert(0, publicList[i]);
                    }
                }
                for (int i = privateList.Count - 1; i >= 0; i--)
                {
                    if (!this.ServerTypeList.Contains(privateList[i]))
                    {
                        this.ServerTypeList.Insert(0, privateList[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Removing an object that is not in the list does nothing.
        /// </summary>
        private void OnReMoverServer(object serverType)
        {
            if (ServerTypeList.Contains(serverType))
            {
                ServerTypeList.Remove(serverType);
            }
        }

        /// <summary>
        /// 验证类型
        /// </summary>
        /// <param name="typeStr"></param>
        private void OnVerType(string typeStr)
        {
            // Enum.Parse accepts a member name or a numeric string and is case-sensitive here. A
            // null string throws ArgumentNullException and an unknown name throws
            // ArgumentException; either way verType keeps its old value.
            verType =(GroupVerType)Enum.Parse(typeof(GroupVerType), typeStr);
        }


        /// <summary>
        /// 获取或设置 多云环境列表
        /// </summary>
        public ObservableCollection<object> ServerTypeList
        {
            get { return this._serverTypeList; }
            // Replacing the collection raises ServerTypeList so the view rebinds to the new
            // instance.
            set { this._serverTypeList = value; this.RaisePropertyChanged("ServerTypeList"); }
        }

        /// <summary>
        /// 获取或设置群组类型选择索引
        /// </summary>
        public int GroupTypeSelectedIndex
        {
            get { return this._groupTypeSelectedIndex; }
            set { this._groupTypeSelectedIndex = value; this.RaisePropertyChanged("GroupTypeSelectedIndex"); }
        }

        /// <summary>
        /// 获取或设置群组名称
        /// </summary>
        public string GroupName
        {
            get { return this._groupName; }
            set { this._groupName = value; this.RaisePropertyChanged("GroupName"); }
        }

        /// <summary>
        /// 获取或设置群组描述
        /// </summary>
        public string GroupDesc
        {
            get { return this._groupDesc; }
            set { this._groupDesc = value; this.RaisePropertyChanged("GroupDesc"); }
        }

        /// <summary>
        /// 获取或设置 认证问题
        /// </summary>
        public string VerificationDesc
        {
            get { return this._verificationDesc; }
            set { this._verificationDesc = value; this.RaisePropertyChanged("VerificationDesc"); }
        }

        /// <summary>
        /// 获取或设置 激活码
        /// </summary>
        public string ActivationCode
        {
            get { return this._activationCode; }
            set { this._activationCode = value; this.RaisePropertyChanged("ActivationCode"); }
        }



    }
}
