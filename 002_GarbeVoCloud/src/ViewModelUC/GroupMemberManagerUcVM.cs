using GPClient.Entity;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群成员管理（群与联系人界面的功能见下一步）
    /// </summary>
    public class GroupMemberManagerUcVM : CustomViewModel
    {
        public GroupMemberManagerUcVM(ClientGroupInfo group)
        {
        }
    }
}
