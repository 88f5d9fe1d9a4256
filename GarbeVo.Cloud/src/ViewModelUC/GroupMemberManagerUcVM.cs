/*
 * Manages the members of one group. On load it fetches the member list from the server, remembers
 * the current user's group nickname and publishes the list. Each command sends one change to the
 * server and passes the result to AfterChange, which reloads the whole list on success or shows
 * the error otherwise. Every call uses the GroupID of the group passed to the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群成员管理：成员列表、设置管理员、移出成员、修改自己的群名片
    /// </summary>
    public class GroupMemberManagerUcVM : CustomViewModel
    {
        private ClientGroupInfo group;
        private ObservableCollection<ClientGroupMemberInfo> groupMembers;
        private string nikeName;

        public GroupMemberManagerUcVM(ClientGroupInfo group)
        {
            this.group = group;
            SetManagerCommand = new RelayCommand<ClientGroupMemberInfo>(OnSetManager);
            DeleteMemberCommand = new RelayCommand<ClientGroupMemberInfo>(OnDeleteMember);
            SetNikeNameCommand = new RelayCommand(OnSetNikeName);
        }

        /// <summary>
        /// 群成员，SetGroupMangerConverter和SetMemberNickDeleteConverter从中找到自己
        /// </summary>
        public ObservableCollection<ClientGroupMemberInfo> GroupMembers
        {
            get { return groupMembers; }
            set { groupMembers = value; RaisePropertyChanged("GroupMembers"); }
        }

        /// <summary>
        /// 自己的群名片
        /// </summary>
        public string NikeName
        {
            get { return nikeName; }
            set { nikeName = value; RaisePropertyChanged("NikeName"); }
        }

        /// <summary>
        /// 设置或取消管理员
        /// </summary>
        public RelayCommand<ClientGroupMemberInfo> SetManagerCommand { get; private set; }

        /// <summary>
        /// 移出成员
        /// </summary>
        public RelayCommand<ClientGroupMemberInfo> DeleteMemberCommand { get; private set; }

        /// <summary>
        /// 修改自己的群名片
        /// </summary>
        public RelayCommand SetNikeNameCommand { get; private set; }

        protected override void OnLoad()
        {
            // The list is fetched in OnLoad rather than in the constructor, so GroupMembers stays
            // null until OnLoad has run.
            LoadMembers();
        }

        private void LoadMembers()
        {
            List<ClientGroupMemberInfo> members;
            ErrorCode code = ServerHelper.ClientManager.GetGroupMemberList(group.GroupID, out members);
            // On failure the previous list and nickname are kept, and only ErrorMessage reports
            // the mapped code.
            if (code != ErrorCode.Success)
            {
                ErrorMessage = "获取群成员失败：" + EnumMapping.ErrorCodeToStr(code);
                return;
            }
            // The current user is found by ServerHelper.UserId; when no member matches, NikeName
            // keeps its previous value.
            ClientGroupMemberInfo self = members.FirstOrDefault(x => x.UserID == ServerHelper.UserId);
            if (self != null)
            {
                NikeName = self.GroupNikeName;
            }
            // A new collection replaces the old one, so the view refreshes through the
            // GroupMembers change notification rather than through item events.
            GroupMembers = new ObservableCollection<ClientGroupMemberInfo>(members);
        }

        private void OnSetManager(ClientGroupMemberInfo member)
        {
            // The group master's type is never changed, so the click is ignored.
            if (member.MemberType == GroupMemberType.GroupMaster)
            {
                return;
            }
            // Works as a toggle: a manager becomes a plain member, and any other non-master member
            // becomes a manager.
            GroupMemberType type = member.MemberType == GroupMemberType.GroupManager ? GroupMemberType.Member : GroupMemberType.GroupManager;
            AfterChange(ServerHelper.ClientManager.SetGroupMemberType(group.GroupID, member.UserID, type));
        }

        private void OnDeleteMember(ClientGroupMemberInfo member)
        {
            // The confirmation names the member's group nickname, and any answer other than OK
            // sends nothing.
            if (ShowHelper.MessageBoxDialog("提示", "确定将“" + member.GroupNikeName + "”移出本群吗？", MsgBoxBtn.OkCancel, true) == CustomDialogResult.OK)
            {
                AfterChange(ServerHelper.ClientManager.DeleteGroupMember(group.GroupID, member.UserID));
            }
        }

        private void OnSetNikeName()
        {
            // Sends the bound NikeName as it stands, including an empty string; no user ID is
            // passed.
            AfterChange(ServerHelper.ClientManager.SetGroupMemberNikeName(group.GroupID, NikeName));
        }

        /// <summary>
        /// 成功时重新获取成员列表，失败时提示
        /// </summary>
        private void AfterChange(ErrorCode code)
        {
            if (code == ErrorCode.Success)
            {
                // A full reload shows the server's version of the change instead of patching the
                // local list.
                LoadMembers();
            }
            else
            {
                ShowHelper.MessageBoxDialog("提示", "操作失败：" + EnumMapping.ErrorCodeToStr(code), MsgBoxBtn.Ok);
            }
        }
    }
}
