using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 加群申请（群与联系人界面的功能见下一步）
    /// </summary>
    public class JoinGroupRequestUcVM : CustomViewModel
    {
        public JoinGroupRequestUcVM(GPClient.Message.JoinGroup message)
        {
        }
    }
}
