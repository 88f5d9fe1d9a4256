/*
 * Holds the login window's single command, LoginCommand. It is created in the constructor and
 * bound to OnLogin, which receives the command's object parameter. OnLogin's body is empty, so
 * executing the command changes no state.
 */
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Controls;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GarbeVo.Cloud.ViewModelWindow
{
    /// <summary>
    /// 登录窗口的VM
    /// </summary>
    public class LoginWindowVM : ViewModelBase
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public LoginWindowVM()
        {
            LoginCommand = new RelayCommand<object>(OnLogin);
        }

        /// <summary>
        /// 登录命令
        /// </summary>
        public RelayCommand<object> LoginCommand { get; private set; }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="obj"></param>
        private void OnLogin(object obj)
        {

        }
    }
}
