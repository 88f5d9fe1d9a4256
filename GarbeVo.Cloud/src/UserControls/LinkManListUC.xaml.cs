/*
 * Code-behind for a contact list that loads its XAML and then sets its data context to the
 * LinkManListUcVM that ViewModelFactory returns for the argument true.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// LinkManListUC.xaml 的交互逻辑
    /// </summary>
    public partial class LinkManListUC : UserControl
    {
        public LinkManListUC()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel<LinkManListUcVM>(true);
        }
    }
}
