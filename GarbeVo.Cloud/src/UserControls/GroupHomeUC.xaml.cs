/*
 * Shows a group's home page. The two-argument constructor binds a GroupHomeUcVM built from the
 * group by ViewModelFactory; the parameterless one only loads the XAML.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// GroupHomeUC.xaml 的交互逻辑
    /// </summary>
    public partial class GroupHomeUC : UserControl
    {
        public GroupHomeUC(ClientGroupInfo group,string id)
        {
            InitializeComponent();
            GroupHomeUcVM vm = ViewModelFactory.GetViewModel<GroupHomeUcVM>(new object[] { group }, id, true);
            this.DataContext = vm;
        }

        /// <summary>
        /// Sets no DataContext, so bindings use whatever this control inherits from its parent
        /// element.
        /// </summary>
        public GroupHomeUC()
        {
            InitializeComponent();
        }
    }
}
