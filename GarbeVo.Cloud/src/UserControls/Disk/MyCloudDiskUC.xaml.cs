/*
 * Code-behind for the cloud disk list: it hands the list's SelectedItems to MyCloudDiskUcVM,
 * forwards double clicks to the view model's folder command, and passes image load and unload
 * events to an ImageLoadHelper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls.Disk
{
    /// <summary>
    /// 我的网盘：当前文件夹的内容，双击进入文件夹或下载文件
    /// </summary>
    public partial class MyCloudDiskUC : UserControl
    {
        private ImageLoadHelper load = new ImageLoadHelper();
        private MyCloudDiskUcVM vm;

        /// <summary>
        /// goRoot为true时回到根目录，否则显示上次所在的文件夹
        /// </summary>
        public MyCloudDiskUC(bool goRoot)
        {
            InitializeComponent();
            vm = ViewModelFactory.GetViewModel<MyCloudDiskUcVM>(true);
            // SelectedItems is the list's own live collection, so the view model reads the current
            // selection without any extra events.
            vm.SelectedFiles = list.SelectedItems;
            DataContext = vm;
            // The root command runs only when goRoot is set and a current folder exists; otherwise
            // the view keeps whatever folder the view model already holds.
            if (goRoot && vm.CurrentFolder != null)
            {
                vm.GoRootFolderCommand.Execute(null);
            }
        }

        private void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            vm.GoFolderCommand.Execute(e);
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            load.Image_Loaded(sender, e);
        }

        private void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            load.Image_Unloaded(sender, e);
        }
    }
}
