/*
 * Manages the members of a group. The constructor binds a GroupMemberManagerUcVM built from the
 * group. Each row's image closes its bitmap's stream when it is unloaded, and each row's button
 * opens that member's profile in a dialog.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using System.Windows.Media.Imaging;
using System.Windows;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// GroupMemberManagerUC.xaml 的交互逻辑
    /// </summary>
    public partial class GroupMemberManagerUC : UserControl
    {
        public GroupMemberManagerUC(ClientGroupInfo group,string id)
        {
            InitializeComponent();
            object[] constructionParameters = new object[] { group };
            GroupMemberManagerUcVM vm = ViewModelFactory.GetViewModel<GroupMemberManagerUcVM>(constructionParameters, id, true);
            this.DataContext = vm;
        }

        private void setImg_Unloaded(object sender, RoutedEventArgs e)
        {
            // Expects the source to be a BitmapImage loaded from a stream. Closing StreamSource
            // releases that stream when the row leaves the tree.
            Image img = sender as Image;
            (img.Source as BitmapImage).StreamSource.Close();
        }

        /// <summary>
        /// 查看该成员的个人资料
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // The row's DataContext is the member shown in that row; the cast throws if it
                // holds anything else.
                ClientGroupMemberInfo member = (ClientGroupMemberInfo)btn.DataContext;
                // The dialog title is the member's group nickname. UserID is passed twice, as the
                // long user id and as its string form, to match PersonalInformationUC(long,
                // string).
                ShowHelper.ShowDialogUc<PersonalInformationUC>(member.GroupNikeName, new object[] { member.UserID, member.UserID.ToString() });
            }
        }
    }
}
