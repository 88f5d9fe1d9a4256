/*
 * Builds the list of join-group requests from the stored messages that GetGroupJoinMessage(20)
 * returns; each row is turned into a JoinGroup message and shown in a JoinGroupRequestUC.
 */
using System.Windows.Controls;
using GPClient.Message;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls.Group
{
    /// <summary>
    /// 群系统消息：本地保存的最近加群申请，每条由JoinGroupRequestUC同意或拒绝
    /// </summary>
    public partial class GroupSysMessage : UserControl
    {
        public GroupSysMessage()
        {
            InitializeComponent();
            foreach (GroupMessageInfo info in ServerHelper.sqlHelper.GetGroupJoinMessage(20))
            {
                JoinGroup message = new JoinGroup { MessageID = info.ID, GroupID = info.GroupID, GroupName = info.GroupName, UserID = info.UserID, UserNikeName = info.UserNikeName, CreationTime = info.CreationTime };
                // The cast on the next line relies on JoinGroupRequestUC setting a
                // JoinGroupRequestUcVM as its data context; the stored text becomes the
                // applicant's answer after the control has been built.
                JoinGroupRequestUC request = new JoinGroupRequestUC(message, message.MessageID.ToString());
                ((JoinGroupRequestUcVM)request.DataContext).Answer = info.MessageStr;
                requestList.Children.Add(request);
            }
        }
    }
}
