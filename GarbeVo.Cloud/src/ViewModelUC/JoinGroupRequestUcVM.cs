/*
 * Backs one join request row: it keeps the JoinGroup message, lets the user type refusal grounds,
 * and sends an allow or refuse call for the message's group and user, showing the outcome in
 * Result. Answer is filled in by the caller after construction.
 */
using GPClient.Message;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 一条加群申请：同意或拒绝
    /// </summary>
    public class JoinGroupRequestUcVM : CustomViewModel
    {
        private JoinGroup message;
        private string answer;
        /// <summary>
        /// Starts as an empty string rather than null, so a refusal without text sends an empty
        /// reason.
        /// </summary>
        private string grounds = "";
        private string result;

        public JoinGroupRequestUcVM(JoinGroup message)
        {
            this.message = message;
            AllowCommand = new RelayCommand(OnAllow);
            RefuseCommand = new RelayCommand(OnRefuse);
        }

        /// <summary>
        /// 申请消息
        /// </summary>
        public JoinGroup Message
        {
            get { return message; }
        }

        /// <summary>
        /// 申请人的验证信息
        /// </summary>
        public string Answer
        {
            get { return answer; }
            set { answer = value; RaisePropertyChanged("Answer"); }
        }

        /// <summary>
        /// 拒绝理由
        /// </summary>
        public string Grounds
        {
            get { return grounds; }
            set { grounds = value; RaisePropertyChanged("Grounds"); }
        }

        /// <summary>
        /// 处理结果
        /// </summary>
        public string Result
        {
            get { return result; }
            set { result = value; RaisePropertyChanged("Result"); }
        }

        /// <summary>
        /// 同意加入
        /// </summary>
        public RelayCommand AllowCommand { get; private set; }

        /// <summary>
        /// 拒绝加入
        /// </summary>
        public RelayCommand RefuseCommand { get; private set; }

        private void OnAllow()
        {
            ErrorCode code = ServerHelper.ClientManager.AllowJoinGroup(message.GroupID, message.UserID);
            // Result is display text: either "已同意" or the failure prefix followed by the mapped
            // error text.
            Result = code == ErrorCode.Success ? "已同意" : "同意失败：" + EnumMapping.ErrorCodeToStr(code);
        }

        private void OnRefuse()
        {
            // Grounds is sent to the server as the refusal reason.
            ErrorCode code = ServerHelper.ClientManager.RefusedJoinGroup(message.GroupID, message.UserID, Grounds, false);
            Result = code == ErrorCode.Success ? "已拒绝" : "拒绝失败：" + EnumMapping.ErrorCodeToStr(code);
        }
    }
}
