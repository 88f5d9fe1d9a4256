/*
 * Holds one user's ID and loads that user's profile from the client manager, exposing it for
 * binding or setting an error message on failure. Its command opens the head-editing dialog for
 * the same ID.
 */
using GPClient.Entity;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.UserControls;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 个人资料；自己的资料可修改头像
    /// </summary>
    public class PersonalInformationUcVm : CustomViewModel
    {
        private long userId;
        private ClientUserInfo userInfo;

        public PersonalInformationUcVm(long userId)
        {
            this.userId = userId;
            EditHeadCommand = new RelayCommand(OnEditHead);
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public long UserId
        {
            get { return userId; }
        }

        /// <summary>
        /// 是否当前登录用户
        /// </summary>
        public bool IsSelf
        {
            // The logged-in user's ID is read on every access, so the result follows any later
            // change to ServerHelper.UserId.
            get { return userId == ServerHelper.UserId; }
        }

        /// <summary>
        /// 用户资料
        /// </summary>
        public ClientUserInfo UserInfo
        {
            get { return userInfo; }
            set { userInfo = value; RaisePropertyChanged("UserInfo"); }
        }

        /// <summary>
        /// 修改头像命令
        /// </summary>
        public RelayCommand EditHeadCommand { get; private set; }

        protected override void OnLoad()
        {
            ClientUserInfo info;
            // On failure UserInfo is left unchanged, so it stays null if no earlier load
            // succeeded.
            ErrorCode code = ServerHelper.ClientManager.GetUserInfo(userId, out info);
            if (code == ErrorCode.Success)
            {
                UserInfo = info;
            }
            else
            {
                ErrorMessage = "获取资料失败：" + EnumMapping.ErrorCodeToStr(code);
            }
        }

        private void OnEditHead()
        {
            // The dialog gets its arguments as an object array: null first, then the user ID as
            // text, then false.
            ShowHelper.ShowDialogUc<EditHeadUC>("修改头像", new object[] { null, userId.ToString(), false });
        }
    }
}
