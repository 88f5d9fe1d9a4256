using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 个人信息（群与联系人界面的功能见下一步）
    /// </summary>
    public class PersonalInformationUcVm : CustomViewModel
    {
        public PersonalInformationUcVm(long userId)
        {
        }
    }
}
