/*
 * Drives login. OnLogin checks the input, reads the password on the UI thread and runs LoginFun on
 * a BackgroundWorker. LoginFun opens a login session unless a captcha image is already shown, logs
 * in, and keeps VerImg in step with the image the server returns. On success the server state is
 * initialised, and the main window replaces the login window on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Windows.Controls;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 登录面板的VM：建立会话、登录、初始化后切换到主窗口
    /// </summary>
    public class LoginUcVm : CustomViewModel
    {
        private string id;
        private string verCode = "";
        private byte[] verImg;

        public LoginUcVm()
        {
            LoginCommand = new RelayCommand<object>(OnLogin);
        }

        /// <summary>
        /// 登录账号（邮箱）
        /// </summary>
        public string Id
        {
            get { return id; }
            set
            {
                id = value;
                RaisePropertyChanged("Id");
                // A changed account drops the shown captcha, so the next login opens a new session
                // for that account.
                VerImg = null;
            }
        }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerCode
        {
            get { return verCode; }
            set
            {
                verCode = value;
                RaisePropertyChanged("VerCode");
            }
        }

        /// <summary>
        /// 当前会话要求的验证码图片，不要求时为null
        /// </summary>
        public byte[] VerImg
        {
            get { return verImg; }
            set
            {
                verImg = value;
                RaisePropertyChanged("VerImg");
            }
        }

        /// <summary>
        /// 参数为密码框
        /// </summary>
        public RelayCommand<object> LoginCommand { get; private set; }

        /// <summary>
        /// 建立会话并登录，成功时记下ServerHelper.UserId；img为服务器随会话或换图返回的验证码图片，同时显示在VerImg
        /// </summary>
        public ErrorCode LoginFun(string account, SecureString pwd, out byte[] img)
        {
            // 已显示验证码时沿用其会话，验证码随该会话的登录发送
            byte[] shown = VerImg;
            // Gives the out parameter a value on every path; each later branch overwrites it.
            img = shown;
            ErrorCode code;
            if (shown == null)
            {
                // On a first attempt VerCode is normally empty; if the session returns an image
                // and the login fails, that image becomes VerImg, and the next attempt reuses this
                // session with the typed code.
                code = ServerHelper.ClientManager.CreateLoginSession(account, out img);
                if (code != ErrorCode.Success)
                {
                    // A failed session returns early and leaves VerImg and VerCode untouched.
                    return code;
                }
            }
            code = ServerHelper.ClientManager.Login(pwd, VerCode, Environment.MachineName, false);
            if (code == ErrorCode.Success)
            {
                ServerHelper.UserId = ServerHelper.ClientManager.UserID;
                img = null;
            }
            else if (shown != null)
            {
                // 显示的验证码已用过，换一张
                ServerHelper.ClientManager.GetVerCode(out img);
            }
            // An empty array is treated like null, so zero bytes hide the captcha; the typed code
            // is cleared after every attempt.
            VerImg = img != null && img.Length > 0 ? img : null;
            VerCode = "";
            return code;
        }

        /// <summary>
        /// 密码在界面线程读出，登录和初始化在后台线程进行
        /// </summary>
        private void OnLogin(object obj)
        {
            PasswordBox passwordBox = obj as PasswordBox;
            // A missing password box or an empty account stops here; an empty password is still
            // sent.
            if (passwordBox == null || string.IsNullOrEmpty(Id))
            {
                ErrorMessage = "请输入账号和密码";
                return;
            }
            // The account and the SecurePassword are read here because the worker runs off the UI
            // thread, and WPF controls must be read on the thread that owns them.
            string account = Id;
            SecureString pwd = passwordBox.SecurePassword;
            IsLoading = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                byte[] img;
                ErrorCode code = LoginFun(account, pwd, out img);
                ErrorMessage = EnumMapping.ErrorCodeToStr(code);
                if (code == ErrorCode.Success)
                {
                    // InitServer also runs on the worker thread; if it fails, the login window
                    // stays open and shows a message.
                    if (!ServerHelper.Server.InitServer())
                    {
                        ErrorMessage = "初始化应用程序失败请重新登录";
                    }
                    else
                    {
                        // Window changes are posted to the UI dispatcher, and the main window is
                        // shown before the login window closes.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            NavWindowHelper.CurrNavWindowHelper.ChangeMainWindow(SetWindowState.Show);
                            NavWindowHelper.CurrNavWindowHelper.ChangeLoginWindow(SetWindowState.Close);
                        }));
                    }
                }
                // IsLoading is cleared on every path, including failed logins.
                IsLoading = false;
            };
            worker.RunWorkerAsync();
        }
    }
}
