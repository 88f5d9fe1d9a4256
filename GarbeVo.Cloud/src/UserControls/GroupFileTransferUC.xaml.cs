/*
 * Code-behind for the group file transfer list; it loads its layout and binds to the
 * GroupFileTransferUcVM from ViewModelFactory.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 群文件传输列表：本次登录中创建的群文件上传和下载任务
    /// </summary>
    public partial class GroupFileTransferUC : UserControl
    {
        public GroupFileTransferUC()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<GroupFileTransferUcVM>(true);
        }
    }
}
