/*
 * Shows the details of one cloud disk item by binding the layout directly to the item passed in.
 */
using System.Windows.Controls;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls.Disk
{
    /// <summary>
    /// 文件的碎片分布：存放各碎片的数据服务器
    /// </summary>
    public partial class FileDetailUC : UserControl
    {
        public FileDetailUC(DirectoryItem item)
        {
            InitializeComponent();
            DataContext = item;
        }
    }
}
