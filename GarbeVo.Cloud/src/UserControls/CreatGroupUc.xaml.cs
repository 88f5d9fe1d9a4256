/*
 * Code-behind for the group creation panel; it only loads its layout and takes its data context
 * from ViewModelFactory.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 创建群：群资料、加群方式和至少两个存储云
    /// </summary>
    public partial class CreatGroupUc : UserControl
    {
        public CreatGroupUc()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<CreatGroupUcVm>(false);
        }
    }
}
