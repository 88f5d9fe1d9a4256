using System;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群聊天（群与联系人界面的功能见下一步）
    /// </summary>
    public class TalkGroupUcVM : CustomViewModel
    {
        /// <summary>
        /// 群消息发送成功
        /// </summary>
        public static event Action GroupMessageSended;

        public TalkGroupUcVM(object group)
        {
        }
    }
}
