/*
 * Code-behind for the group page; it only loads its layout and sets no data context.
 */
using System.Windows.Controls;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 我的群：左边联系人面板（群列表），talkWindow放各群的聊天面板
    /// </summary>
    public partial class GroupMainUC : UserControl
    {
        public GroupMainUC()
        {
            InitializeComponent();
        }
    }
}
