/*
 * Edits a group's profile: its name, description, group type, join verification and bulletin. The
 * constructor copies the current values from the ClientGroupInfo into bindable properties and
 * keeps a second "old" copy of each; OnLoad fetches the bulletin from the server in the same way.
 * SaveGroupInfo is wired as the save command of the GroupInfoUcVM cached under the same group id.
 * It compares each property with its old copy and sends only the changed ones, one server call at
 * a time. The old copies are refreshed only after a call succeeds, so they hold what the server
 * last accepted.
 */
using System;
using GPProtocol;
using GPClient.Entity;
using GPProtocol.Entity;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// EditGroupInfoUc 的ViewModel
    /// </summary>
    public class EditGroupInfoUcVM : CustomViewModel
    {
        /// <summary>
        /// Group id used for every server call in OnLoad and SaveGroupInfo.
        /// </summary>
        private long groupId;
        private ClientGroupInfo group;
        /// <summary>
        /// The fields starting with old hold the last values known to the server; SaveGroupInfo
        /// sends a field only when its bound property differs from them.
        /// </summary>
        private string oldGroupName;
        private string oldGroupDesc;
        private string oldGroupBulletin;
        private string oldVerQuestion;
        private GroupType oldGroupType;
        private GroupVerType oldVerType;
        private string groupBulletin;
        #region 属性
        private string _groupName;
        private string _groupDesc;
        private bool adminVer;
        private bool adminVerQuestion;
        private bool rejectJoin;
        /// <summary>
        /// Stays empty unless SetVer sees SuccessWithQuestion, so for the other verification types
        /// SaveGroupInfo sends an empty question.
        /// </summary>
        private string verQuestion = "";
        /// <summary>
        /// Index 0 corresponds to GroupType.NotVerify in SetSelectedIndex.
        /// </summary>
        private int _groupTypeSelectedIndex = 0;

        public EditGroupInfoUcVM(ClientGroupInfo group)
        {

            // The GroupInfoUcVM is looked up with the group id as its cache key; at the end of the
            // constructor its save command is pointed at this instance's SaveGroupInfo.
            GroupInfoUcVM vm = ViewModelFactory.GetViewModel<GroupInfoUcVM>(null, group.GroupID.ToString());
            this.group = group;
            this.groupId = group.GroupID;
            GroupName = group.GroupName;
            oldGroupName = GroupName;
            GroupDesc = group.GroupDescription;
            oldGroupDesc = group.GroupDescription;
            // SetVer and SetSelectedIndex must run before the old type and verification values are
            // captured below, because oldVerQuestion is read back from the VerQuestion property
            // that SetVer fills.
            SetVer(group.GroupVerType, group.VerQuestion);
            SetSelectedIndex(group.GroupType);
            oldGroupType = group.GroupType;
            oldVerType = group.GroupVerType;
            oldVerQuestion = VerQuestion;
            vm.SaveGroupInfoCommand = new RelayCommand(SaveGroupInfo);
        }
        /// <summary>
        /// 加载时
        /// </summary>
        protected override void OnLoad()
        {
            // A failure code only shows a message. The out value is still assigned and also
            // becomes the baseline, so an unchanged bulletin is not resent on save.
            try
            {
                string bulletin;
                ErrorCode code = ServerHelper.ClientManager.GetGroupBulletin(groupId, out bulletin);
                if (code != ErrorCode.Success)
                {
                    ShowHelper.MessageBoxDialog("提示：", "获取群公告失败", MsgBoxBtn.Ok);
                }
                GroupBulletin = bulletin;
                oldGroupBulletin = bulletin;
            }
            catch (Exception ex)
            {
                // On an exception the stack trace is shown and GroupBulletin and oldGroupBulletin
                // keep their previous values.
                ShowHelper.MessageBoxDialog("Bulletin异常", ex.StackTrace, MsgBoxBtn.Ok);
            }

        }
        public string GroupBulletin
        {
            get { return groupBulletin; }
            set
            {
                // Equal values return early, so bindings are not notified when nothing changed.
                if (groupBulletin == value)
                    return;
                else
                {
                    groupBulletin = value;
                    RaisePropertyChanged("GroupBulletin");
                }
            }
        }
        /// <summary>
        /// 组类型选中的项
        /// </summary>
        public int GroupTypeSelectedIndex
        {
            get { return _groupTypeSelectedIndex; }
            set
            {
                if (_groupTypeSelectedIndex == value)
                    return;
                _groupTypeSelectedIndex = value;
                RaisePropertyChanged("GroupTypeSelectedIndex");
            }
        }

        /// <summary>
        /// 组名称
        /// </summary>
        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                if (_groupName == value)
                    return;
                _groupName = value;
                RaisePropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// 组描述
        /// </summary>
        public string GroupDesc
        {
            get
            {
                return _groupDesc;
            }
            set
            {
                if (_groupDesc == value)
                    return;
                _groupDesc = value;
                RaisePropertyChanged("GroupDesc");
            }
        }

        /// <summary>
        /// 验证类型：管理员需要验证
        /// </summary>
        public bool AdminVer
        {
            get { return adminVer; }
            set
            {
                // Unlike the name and description setters, the verification setters notify on
                // every assignment, even when the value is unchanged.
                adminVer = value;
                RaisePropertyChanged("AdminVer");
            }
        }

        /// <summary>
        /// 验证类型：答案验证
        /// </summary>
        public bool AdminVerQuestion
        {
            get { return adminVerQuestion; }
            set
            {
                adminVerQuestion = value;
                RaisePropertyChanged("AdminVerQuestion");
            }
        }

        /// <summary>
        /// 验证类型：拒绝加入
        /// </summary>
        public bool RejectJoin
        {
            get
            {
                return rejectJoin;
            }
            set
            {
                rejectJoin = value;
                RaisePropertyChanged("RejectJoin");
            }
        }

        public string VerQuestion
        {
            get
            {
                return verQuestion;
            }
            set
            {
                verQuestion = value;
                RaisePropertyChanged("VerQuestion");
            }
        }
        #endregion

        /// <summary>
        /// 设置认证方式
        /// </summary>
        /// <param name="verType"></param>
        /// <param name="verQuestion">如果verType为GroupVerType.SuccessWithQuestion，需要传入验证问题</param>
        private void SetVer(GroupVerType verType, string verQuestion)
        {
            // Only one flag is set per type, and any other type leaves all flags false and
            // VerQuestion unchanged. The DenyApplication case writes the rejectJoin field
            // directly, so no RejectJoin notification is raised here.
            switch (verType)
            {
                case GroupVerType.SuccessWithQuestion:
                    AdminVerQuestion = true;
                    VerQuestion = verQuestion;
                    break;
                case GroupVerType.AdministratorApproval:
                    AdminVer = true;
                    break;
                case GroupVerType.DenyApplication:
                    rejectJoin = true;
                    break;
            }
        }
        
        /// <summary>
        /// 获取验证类型
        /// </summary>
        /// <returns></returns>
        private GroupVerType GetVerType()
        {
            // AdminVer wins when both flags are true. When neither is set the result is
            // DenyApplication, whatever RejectJoin holds. Example: AdminVer false and
            // AdminVerQuestion true gives SuccessWithQuestion.
            if (AdminVer)
                return GroupVerType.AdministratorApproval;
            else if (AdminVerQuestion)
                return GroupVerType.SuccessWithQuestion;

            return GroupVerType.DenyApplication;
        }
        private void SetSelectedIndex(GroupType groupType)
        {
            // Maps each group type to its position in the type selector; a type not listed leaves
            // the current index unchanged.
            switch (groupType)
            {
                case GroupType.NotVerify:
                    GroupTypeSelectedIndex = 0;
                    break;
                case GroupType.VideoGroup:
                    GroupTypeSelectedIndex = 1;
                    break;
                case GroupType.Public:
                    GroupTypeSelectedIndex = 2;
                    break;
                case GroupType.Friend:
                    GroupTypeSelectedIndex = 3;
                    break;
                case GroupType.HomeGroup:
                    GroupTypeSelectedIndex = 4;
                    break;
                case GroupType.Private:
                    GroupTypeSelectedIndex = 5;
                    break;
            }
        }

        private GroupType GetSelectedGroupType()
        {
            // Inverse of SetSelectedIndex: indices 0 to 4 map back to their types, and any other
            // value, such as 5 or -1, yields Private.
            switch (GroupTypeSelectedIndex)
            {
                case 0:
                    return GroupType.NotVerify;
                case 1:
                    return GroupType.VideoGroup;
                case 2:
                    return GroupType.Public;
                case 3:
                    return GroupType.Friend;
                case 4:
                    return GroupType.HomeGroup;
                default:
                    return GroupType.Private;
            }
        }
        /// <summary>
        /// 保存按钮命令
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }
        private void SaveGroupInfo()
        {
            // Starts as Success so that the first change is attempted. Each later step runs only
            // while code is still Success, so the first failing call stops the rest.
            ErrorCode code = ErrorCode.Success;
            if (oldGroupName != GroupName)
            {
                code = ServerHelper.ClientManager.ModifyGroupName(groupId, GroupName);
                if (code == ErrorCode.Success)
                    oldGroupName = GroupName;
            }

            // Example: the name and description both changed, ModifyGroupName succeeds and
            // ModifyGroupDescription fails. oldGroupName is updated but oldGroupDesc is not, so a
            // second save skips the name and sends the description and any later changes.
            if (code == ErrorCode.Success && oldGroupDesc != GroupDesc)
            {
                code = ServerHelper.ClientManager.ModifyGroupDescription(groupId, GroupDesc);
                if (code == ErrorCode.Success)
                    oldGroupDesc = GroupDesc;
            }

            if (code == ErrorCode.Success && GetSelectedGroupType() != oldGroupType)
            {
                code = ServerHelper.ClientManager.ModifyGroupType(groupId, GetSelectedGroupType());
                if (code == ErrorCode.Success)
                    oldGroupType = GetSelectedGroupType();
            }

            // A changed question alone triggers a resend, and the current verification type is
            // always sent together with the question.
            if (code == ErrorCode.Success && (GetVerType() != oldVerType || VerQuestion != oldVerQuestion))
            {
                code = ServerHelper.ClientManager.ModifyGroupVerType(groupId, GetVerType(), VerQuestion);
                if (code == ErrorCode.Success)
                {
                    oldVerType = GetVerType();
                    oldVerQuestion = VerQuestion;
                }
            }

            if (code == ErrorCode.Success && oldGroupBulletin != GroupBulletin)
            {
                code = ServerHelper.ClientManager.ModifyGroupBulletin(groupId, GroupBulletin);
                if (code == ErrorCode.Success)
                    oldGroupBulletin = GroupBulletin;
            }

            // Only the error of the first failed call is reported; steps that succeeded before it
            // stay applied on the server.
            if (code != ErrorCode.Success)
            {
                ShowHelper.MessageBoxDialog("提示：", "保存群资料失败：" + EnumMapping.ErrorCodeToStr(code), MsgBoxBtn.Ok);
            }
        }
    }
}
