/*
 * Code-behind for the registration panel: it binds to RegisterUcVM, and because
 * PasswordBox.Password cannot be data-bound, an event handler copies the second password into the
 * view model on every change.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 注册面板；注册成功后可直接登录
    /// </summary>
    public partial class RegisterUC : UserControl
    {
        public RegisterUC()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<RegisterUcVM>(true);
        }

        /// <summary>
        /// 再次输入的密码交给VM，与密码框比较
        /// </summary>
        private void PasswordAgain_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((RegisterUcVM)DataContext).PasswordAgain = ((PasswordBox)sender).Password;
        }
    }
}
