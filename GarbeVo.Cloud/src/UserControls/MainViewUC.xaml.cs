/*
 * Main content area that swaps the bdMain border between views as the navigation radio buttons are
 * checked, and sets which toolbar buttons are enabled for each view. The view model's Upload and
 * Download events route through the transfer list, building it with 0 or 1. The cloud disk
 * handlers enable only upBtn and addBtn and leave the other buttons as they were. Every other view
 * disables all five buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.UserControls.Disk;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// MainViewUC.xaml 的交互逻辑
    /// </summary>
    public partial class MainViewUC : UserControl
    {
        MainViewUcVM mainViewVM;
        public MainViewUC()
        {
            InitializeComponent();
            // The view model is kept so its Upload and Download events can be hooked before it
            // becomes the DataContext.
            mainViewVM = ViewModelFactory.GetViewModel<MainViewUcVM>(true);
            mainViewVM.Download += MainViewVM_Download;
            mainViewVM.Upload += MainViewVM_Upload;
            this.DataContext = mainViewVM;
            this.Loaded += (s, e) =>
            {
                // Checking cloudDiskRb here raises cloudDiskRb_Checked, so the cloud disk view is
                // the first one shown.
                cloudDiskRb.IsChecked = true;
            };
        }

        void MainViewVM_Upload(MainViewUcVM obj)
        {
            // If the radio button was not already checked, setting it raises
            // DeliverRadioButton_Checked. That handler briefly shows a parameterless
            // DeliverListUC, which the next line replaces.
            DeliverRadioButton.IsChecked = true;
            bdMain.Child = new DeliverListUC(0);
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }

        void MainViewVM_Download(MainViewUcVM obj)
        {
            // This follows the same path as the upload handler, except that the list is built with
            // 1.
            DeliverRadioButton.IsChecked = true;
            bdMain.Child = new DeliverListUC(1);
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }

        /// <summary>
        /// 传输列表radioBox选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeliverRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike the Upload and Download paths, this list is built with no argument.
            bdMain.Child = new DeliverListUC();
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }

        private void cloudDiskRb_Checked(object sender, RoutedEventArgs e)
        {
            // downBtn, moveBtn and deleteBtn keep whatever state the previous view left, which is
            // disabled after any other view.
            bdMain.Child = new MyCloudDiskUC(false);
            upBtn.IsEnabled = true;
            addBtn.IsEnabled = true;
        }

        private void historyRb_Checked(object sender, RoutedEventArgs e)
        {
            bdMain.Child = new HistoryRecordUC();
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }

        private void Nikename_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void myGroups_Checked(object sender, RoutedEventArgs e)
        {
            bdMain.Child = new GroupMainUC();
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }

        private void cloudDiskRb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click replaces whatever the Checked handler showed with a disk view built
            // with true. The button states it sets match those of cloudDiskRb_Checked.
            bdMain.Child = new MyCloudDiskUC(true);
            upBtn.IsEnabled = true;
            addBtn.IsEnabled = true;
        }

        private void folderSync_Checked(object sender, RoutedEventArgs e)
        {
            bdMain.Child = new FolderSyncUC();
            upBtn.IsEnabled = false;
            downBtn.IsEnabled = false;
            addBtn.IsEnabled = false;
            moveBtn.IsEnabled = false;
            deleteBtn.IsEnabled = false;
        }
    }
}
