/*
 * Code-behind for a group list that takes its view model from ViewModelFactory and shares it with
 * its context menu.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Controls;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// LinkGroupListUc.xaml 的交互逻辑
    /// </summary>
    public partial class LinkGroupListUc : UserControl
    {
        public LinkGroupListUc()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel<LinkGroupListUcVm>(true);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // A context menu is shown outside the control's visual tree, so it does not inherit
            // the control's DataContext. Copying the DataContext over each time the menu opens
            // lets the menu's bindings find the view model.
            ContextMenu menu = sender as ContextMenu;
            menu.DataContext = this.DataContext;
        }
    }
}
