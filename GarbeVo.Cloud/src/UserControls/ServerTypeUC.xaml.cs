/*
 * Creates a new ServerTypeUcVM for each panel and gives it the live SelectedItems of the public
 * and private lists, so the view model reads the user's choices directly.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 选择多云环境：公有云和私有云各一个多选列表
    /// </summary>
    public partial class ServerTypeUC : UserControl
    {
        public ServerTypeUC()
        {
            InitializeComponent();
            ServerTypeUcVM vm = new ServerTypeUcVM();
            vm.SelectedPublicList = publicList.SelectedItems;
            vm.SelectedPrivateList = privateList.SelectedItems;
            DataContext = vm;
        }
    }
}
