/*
 * Shows a request to join a group. The message is the view model's constructor argument, and the
 * message's MessageID, as text, is passed to ViewModelFactory along with true.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;
using GPClient.Message;
namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// JoinGroupRequestUC.xaml 的交互逻辑
    /// </summary>
    public partial class JoinGroupRequestUC : UserControl
    {
        public JoinGroupRequestUC(JoinGroup message, string id)
        {
            InitializeComponent();
            object[] constructorParameters = new object[] { message};
            JoinGroupRequestUcVM vm = ViewModelFactory.GetViewModel<JoinGroupRequestUcVM>(constructorParameters, message.MessageID.ToString(), true);
            this.DataContext = vm;
        }
    }
}
