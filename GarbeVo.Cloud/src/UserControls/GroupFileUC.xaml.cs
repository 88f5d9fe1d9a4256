/*
 * Shows a group's files by binding a GroupFileUcVM that ViewModelFactory builds from the group,
 * called with the id and true.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// GroupFileUC.xaml 的交互逻辑
    /// </summary>
    public partial class GroupFileUC : UserControl
    {
        public GroupFileUC(ClientGroupInfo group,string id)
        {
            InitializeComponent();
            GroupFileUcVM vm = ViewModelFactory.GetViewModel<GroupFileUcVM>(new object[] { group }, id, true);
            this.DataContext = vm;
        }
    }
}
