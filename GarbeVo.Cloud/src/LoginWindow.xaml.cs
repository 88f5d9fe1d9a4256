/*
 * Loads the login window's XAML and sets its data context to the LoginWindowVM that
 * ViewModelFactory returns, so the window's controls bind to that view model.
 */
using System.Windows;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelWindow;

namespace GarbeVo.Cloud
{
    /// <summary>
    /// 登录窗口：登录面板和注册面板
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<LoginWindowVM>(true);
        }
    }
}
