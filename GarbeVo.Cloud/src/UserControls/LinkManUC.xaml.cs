/*
 * Contact panel that swaps what the contentUc border shows as its radio buttons are checked.
 * friendRb shows a new GroupFileTransferUC, groupRb shows a new LinkGroupListUc, and the history
 * handler only returns.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// LinkManUC.xaml 的交互逻辑
    /// </summary>
    public partial class LinkManUC : UserControl
    {
        public LinkManUC()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel<LinkManUcVm>(true);
        }

        #region 列表切换

        private void friendRb_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the tree, before
            // contentUc has been assigned, so this null check avoids a crash during construction.
            if (contentUc == null) return;
            // Each check builds a fresh view, so anything the previous view held is dropped with
            // it.
            contentUc.Child = null;
            contentUc.Child = new GroupFileTransferUC();
        }

        private void groupRb_Checked(object sender, RoutedEventArgs e)
        {
            if (contentUc == null) return;
            contentUc.Child = null;
            contentUc.Child = new LinkGroupListUc();
        }

        private void historyRb_Checked(object sender, RoutedEventArgs e)
        {
            if (contentUc == null) return;
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
