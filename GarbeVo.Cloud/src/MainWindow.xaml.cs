/*
 * Hosts the main view and controls closing: unless ConstDefine.MainWindowClose is set,
 * Window_Closing asks for confirmation, then removes this login's downloads when DeleteFileOnExit
 * asks for it, saves through ServerHelper and logs out.
 */
using System.ComponentModel;
using System.Windows;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.ViewModelWindow;

namespace GarbeVo.Cloud
{
    /// <summary>
    /// 主窗口，内容为名为mainViewUC的MainViewUC
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<MainWindowVM>(true);
        }

        /// <summary>
        /// MainWindowClose不为true时先确认退出；DeleteFileOnExit为true时删除本次登录下载的文件；
        /// 退出前保存传输完成列表和操作历史，然后注销
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!ConstDefine.MainWindowClose && ShowHelper.MessageBoxDialog("提示", "确定要退出吗？", MsgBoxBtn.OkCancel) != CustomDialogResult.OK)
            {
                // Cancelling keeps the window open, and the early return skips the file cleanup,
                // the save and the logout below.
                e.Cancel = true;
                return;
            }
            DeliverListUcVM deliverVM = ViewModelFactory.GetViewModel<DeliverListUcVM>(true);
            if (ConstDefine.DeleteFileOnExit && deliverVM.HavaFileDownInThisLogin())
            {
                deliverVM.DeleteDownLoadFinishTaskListFile(true);
            }
            ServerHelper.SaveConfig();
            ServerHelper.ClientManager.Logout();
        }
    }
}
