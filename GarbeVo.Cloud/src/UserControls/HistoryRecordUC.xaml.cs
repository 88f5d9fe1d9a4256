/*
 * History list control. It binds a HistoryListUcVm from ViewModelFactory, called with false, and
 * forwards the load and unload events of images in its templates to its own ImageLoadHelper, as
 * the transfer list control does.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// HistoryRecordUC.xaml 的交互逻辑
    /// </summary>
    public partial class HistoryRecordUC : UserControl
    {
        private ImageLoadHelper load = new ImageLoadHelper();

        public HistoryRecordUC()
        {
            InitializeComponent();
            HistoryListUcVm vm = ViewModelFactory.GetViewModel<HistoryListUcVm>(false);
            this.DataContext = vm;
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
