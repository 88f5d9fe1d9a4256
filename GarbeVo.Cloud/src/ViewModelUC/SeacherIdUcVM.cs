/*
 * View model that looks up a group by numeric id and then sends a request to join it. A search
 * parses the id, stores it in groupId and fetches the group info synchronously, and the result is
 * exposed through bound properties. A join sends the stored groupId together with the verification
 * text. A search has to come first, because until one parses an id, groupId is 0. A message box
 * reports the result, and a successful request closes the view.
 */
using System;
using GPProtocol;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.Common;
using GPClient.Entity;

namespace GarbeVo.Cloud.ViewModelUC
{
    public class SeacherIdUcVM:CustomViewModel
    {
        private ClientGroupInfo group;
        private string groupTypeStr;
        private long groupId;
        /// <summary>
        /// Both flags start true, so the view shows no "not found" state and does show the tip
        /// before the first search.
        /// </summary>
        private bool isExitsID = true;
        private bool tip = true;
        public SeacherIdUcVM()
        {
            this.SeacherIdCommand = new RelayCommand<string>(OnSeacherId);
            this.JoinGroupCommand = new RelayCommand<string>(OnJoinGroup);
        }

        public RelayCommand<string> SeacherIdCommand { get; private set; }
        public RelayCommand<string> JoinGroupCommand { get; private set; }
        public ClientGroupInfo GroupInfo
        {
            get { return group; }
            set {
                group = value;
                this.RaisePropertyChanged("GroupInfo");
            }
        }
        public string GroupTypeStr
        {
            get { return groupTypeStr; }
            set {
                groupTypeStr = value;
                this.RaisePropertyChanged("GroupTypeStr");
            }
        }
        public bool IsExitsID
        {
            get { return isExitsID; }
            set {
                this.isExitsID = value;
                this.RaisePropertyChanged("IsExitsID");
            }
        }
        public bool Tip
        {
            get { return tip; }
            set {
                tip = value;
                this.RaisePropertyChanged("Tip");
            }
        }
        private void OnSeacherId(string id)
        {
            long parsedId;
            // Text that is not a number, such as "12a", is ignored: no field changes and no
            // message appears.
            if (Int64.TryParse(id, out parsedId))
            {
                // groupId keeps the parsed value even when the lookup fails, and a later join uses
                // it.
                groupId = parsedId;
                Tip = false;
                group = new ClientGroupInfo();
                ErrorCode err = ServerHelper.ClientManager.GetGroupInfo(groupId, out group);
                if (err == ErrorCode.Success)
                {
                    // GroupInfo and GroupTypeStr change only on success; after a failed lookup
                    // they keep their earlier values.
                    GroupInfo = group;
                    GroupTypeStr = EnumMapping.GroupTypeToStr(group.GroupType);
                    IsExitsID = true;
                }
                else
                {
                    IsExitsID = false;
                }
            }
        }
        private void OnJoinGroup(string verStr)
        {
            if (string.IsNullOrEmpty(verStr))
            {
                ShowHelper.MessageBoxDialog("提示！", "验证信息不能为空", MsgBoxBtn.Ok,false,false);
                return;
            }
            // Runs on the calling thread, so the view waits for the server's reply.
            ErrorCode errCode = ServerHelper.ClientManager.JoinGroup(this.groupId, verStr);
            if (errCode == ErrorCode.Success)
            {
                ShowHelper.MessageBoxDialog("提示：", "您的入群申请已成功发送,请等待管理员验证", MsgBoxBtn.Ok, false, false);
                // The view closes only after a successful request; on failure it stays open with
                // the error code appended to the message.
                this.OnClose(this);
            }
            else
            {
                ShowHelper.MessageBoxDialog("提示：", "申请加入群组失败" + errCode.ToString(), MsgBoxBtn.Ok, false, false);
            }
        }
    }
}
