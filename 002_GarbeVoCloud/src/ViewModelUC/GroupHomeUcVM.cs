using GPClient.Entity;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群主页（群与联系人界面的功能见下一步）
    /// </summary>
    public class GroupHomeUcVM : CustomViewModel
    {
        public GroupHomeUcVM(ClientGroupInfo group)
        {
        }
    }
}
