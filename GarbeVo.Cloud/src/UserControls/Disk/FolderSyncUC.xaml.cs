/*
 * Lets the user pick the local sync folder: it binds to MainViewUcVM and writes the folder chosen
 * in the Windows Forms browser dialog into its SyncFolder.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls.Disk
{
    /// <summary>
    /// 设置本地同步文件夹
    /// </summary>
    public partial class FolderSyncUC : UserControl
    {
        public FolderSyncUC()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Cancelling the dialog leaves SyncFolder unchanged, and choosing a folder only
                // sets the path; syncing starts when the view model's SyncFolderCommand runs.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ((MainViewUcVM)DataContext).SyncFolder = dialog.SelectedPath;
                }
            }
        }
    }
}
