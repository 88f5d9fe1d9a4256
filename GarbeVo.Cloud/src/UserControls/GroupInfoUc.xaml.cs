/*
 * Group details view with a row of radio buttons that swap the page shown in contentBd. Each
 * Checked handler builds a new page control (info editor, member manager, home or files) for the
 * stored group and passes its GroupID as text. On Loaded the home button is checked, which raises
 * homeRb_Checked and shows the home page first.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Controls;
using GarbeVo.Cloud.ViewModelUC;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// GroupInfoUC.xaml 的交互逻辑
    /// </summary>
    public partial class GroupInfoUC : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read by every page switch.
        /// </summary>
        ClientGroupInfo groupInfo;
        public GroupInfoUC(ClientGroupInfo group, string id)
        {
            InitializeComponent();
            this.groupInfo = group;
            this.DataContext = ViewModelFactory.GetViewModel<GroupInfoUcVM>(new object[] { group }, id, true);
            this.Loaded += new RoutedEventHandler(GroupInfoUC_Loaded);
        }

        void GroupInfoUC_Loaded(object sender, RoutedEventArgs e)
        {
            this.homeRb.IsChecked = true;
        }

        private void infoRb_Checked(object sender, RoutedEventArgs e)
        {
            // Each switch builds a new page control instead of reusing the one it replaces.
            this.contentBd.Child = null;
            this.contentBd.Child = new EditGroupInfoUC(this.groupInfo, this.groupInfo.GroupID.ToString());
        }

        private void memberRb_Checked(object sender, RoutedEventArgs e)
        {
            this.contentBd.Child = null;
            this.contentBd.Child = new GroupMemberManagerUC(this.groupInfo, this.groupInfo.GroupID.ToString());
        }

        private void homeRb_Checked(object sender, RoutedEventArgs e)
        {
            this.contentBd.Child = null;
            this.contentBd.Child = new GroupHomeUC(this.groupInfo, this.groupInfo.GroupID.ToString());
        }

        private void fileRb_Checked(object sender, RoutedEventArgs e)
        {
            this.contentBd.Child = null;
            this.contentBd.Child = new GroupFileUC(this.groupInfo, this.groupInfo.GroupID.ToString());
        }
    }
}
