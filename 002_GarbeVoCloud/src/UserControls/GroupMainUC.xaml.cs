using System.Windows.Controls;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 我的群；talkWindow放各群的聊天面板（群列表见下一步）
    /// </summary>
    public partial class GroupMainUC : UserControl
    {
        public GroupMainUC()
        {
            InitializeComponent();
        }
    }
}
