/*
 * Shows the edit form for a group's details. The group is the only constructor argument for an
 * EditGroupInfoUcVM from ViewModelFactory, called with the id and true, and the result is bound as
 * the DataContext.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// EditGroupInfoUC.xaml 的交互逻辑
    /// </summary>
    public partial class EditGroupInfoUC : UserControl
    {
        public EditGroupInfoUC(ClientGroupInfo group, string id)
        {
            InitializeComponent();
            EditGroupInfoUcVM vm = ViewModelFactory.GetViewModel<EditGroupInfoUcVM>(new object[] { group }, id, true);
            this.DataContext = vm;
        }
    }
}
