/*
 * View model for a registration form that also offers a login shortcut. Its three commands read
 * the shared mail address field, and each does its server work on a BackgroundWorker. The get-code
 * command checks the address, opens a registration session and then runs a 60-second countdown on
 * the button caption. The register command checks the form in a fixed order before it calls
 * Register. The login command hands the address and the secure password to the LoginUcVm from
 * ViewModelFactory, and it switches windows once the server has started. OnRegister keeps the
 * PasswordBox it was given so that ClearData can clear it later.
 */
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace GarbeVo.Cloud.ViewModelUC
{
    public class RegisterUcVM : CustomViewModel
    {
        /// <summary>
        /// Each command and worker reads this field directly instead of going through MailAddress.
        /// </summary>
        private string _mailAddress;
        private string _getVerStr;
        /// <summary>
        /// Starts true so the get-code control is enabled before any request; it is false only
        /// while a countdown runs.
        /// </summary>
        private bool _canExecute = true;
        private bool successRegister;
        private string _mailVerCode;
        private string _password;
        private string _passwordAgain;
        private string _hint;
        private long userId;
        /// <summary>
        /// Holds the PasswordBox last passed to OnRegister and stays null until then.
        /// </summary>
        private System.Windows.Controls.PasswordBox pb;

        /// <summary>
        /// VerCode and ActVerCode start as empty strings rather than null, and Register receives
        /// them as they are.
        /// </summary>
        private string _verCode = "" ;
        private string _actVerCode = "";
        public RegisterUcVM() : base()
        {
            this.GetIdentifyingCodeCommand = new RelayCommand(new Action(this.OnGetIdentifyingCode));
            this.RegisterCommand = new RelayCommand<object>(new Action<object>(this.OnRegister));
            this.LoginCommand = new RelayCommand<object>(new Action<object>(this.OnLogin));
            // OnGetIdentifyingCode puts this same caption back when its countdown ends.
            this.GetVerStr = "获取";
        }

        public string MailAddress
        {
            get
            {
                return this._mailAddress;
            }
            set
            {
                if (this._mailAddress != value)
                {
                    this._mailAddress = value;
                    this.RaisePropertyChanged("MailAddress");
                }
            }
        }
        /// <summary>
        /// Raises the change on every set, even when the value is equal, so every countdown tick
        /// reaches the view.
        /// </summary>
        public string GetVerStr
        {
            get
            {
                return this._getVerStr;
            }
            set
            {
                this._getVerStr = value;
                this.RaisePropertyChanged("GetVerStr");
            }
        }
        public bool CanExecute
        {
            get{
                return _canExecute;
            }
            set
            {
                this._canExecute = value;
                this.RaisePropertyChanged("CanExecute");
            }
        }
        public bool SuccessRegister
        {
            get { return successRegister; }
            set {
                if (successRegister != value)
                {
                    successRegister = value;
                    this.RaisePropertyChanged("SuccessRegister");
                }
            }
        }
        public string MailVerCode
        {
            get { return _mailVerCode; }
            set {
                if (_mailVerCode != value)
                {
                    _mailVerCode = value;
                    this.RaisePropertyChanged("MailVerCode");
                }
            }
        }
        public string VerCode
        {
            get
            {
                return _verCode;
            }
            set
            {
                this._verCode = value;
                this.RaisePropertyChanged("VerCode");
            }
        }
        public string Password
        {
            get { return _password; }
            set {
                if (_password != value)
                {
                    _password = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }
        public string PasswordAgain
        {
            get { return _passwordAgain; }
            set
            {
                if (_passwordAgain != value)
                {
                    _passwordAgain = value;
                    this.RaisePropertyChanged("PasswordAgain");
                }
            }
        }
        public string Hint
        {
            get { return _hint; }
            set {
                if (_hint != value)
                {
                    _hint = value;
                    this.RaisePropertyChanged("Hint");
                }
            }
        }
        public string ActVerCode{
            get
            {
                return _actVerCode;
            }
            set{
                this._actVerCode = value;
                this.RaisePropertyChanged("ActVerCode");
            }
        }
        /// <summary>
        /// The setter is private, and a successful Register is the only thing that assigns it.
        /// </summary>
        public long UserId
        {
            get{ return userId; }
            private set {
                userId = value;
                this.RaisePropertyChanged("UserId");
            }
        }
        public RelayCommand GetIdentifyingCodeCommand { get; private set; }
        public RelayCommand<object> RegisterCommand { get; private set; }
        public RelayCommand<object> LoginCommand { get; private set; }

        /// <summary>
        /// Reads SecurePassword on the calling thread before the worker starts, then sets both this
        /// view model's and the login view model's IsLoading flags for the whole call.
        /// </summary>
        private void OnLogin(object obj)
        {
            LoginUcVm loginVm = ViewModelFactory.GetViewModel<LoginUcVm>(true);
            ViewModelFactory.GetViewModel<LoginUcVm>(true).Id = _mailAddress;
            System.Windows.Controls.PasswordBox passwordbox = obj as System.Windows.Controls.PasswordBox;
            System.Security.SecureString pwd = passwordbox.SecurePassword;
            loginVm.IsLoading = true;
            this.IsLoading = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                byte[] verImg ;
                ErrorCode errCode = loginVm.LoginFun(_mailAddress,pwd, out verImg);
                this.ErrorMessage = EnumMapping.ErrorCodeToStr(errCode);
                // A successful login still needs InitServer to succeed; if it fails, the windows
                // stay as they are and the error text replaces the login result message.
                if (errCode == ErrorCode.Success)
                {
                    //设置数据服务
                    if(!ServerHelper.Server.InitServer())
                    {
                        this.ErrorMessage = "初始化应用程序失败请重新登录";
                    }
                    else
                    {
                        // DoWork runs off the UI thread, so the window changes go through the
                        // dispatcher: the main window is shown first, then the login window is
                        // hidden and closed.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            NavWindowHelper.CurrNavWindowHelper.ChangeMainWindow(SetWindowState.Show);
                            NavWindowHelper.CurrNavWindowHelper.ChangeLoginWindow(SetWindowState.Hide);
                            NavWindowHelper.CurrNavWindowHelper.ChangeLoginWindow(SetWindowState.Close);
                        }));
                    }
                }
                // Both loading flags are cleared on every path once LoginFun has returned.
                this.IsLoading = false;
                loginVm.IsLoading = false;
                e.Cancel = true;
            };
           
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Checks the address on the calling thread and returns before any worker starts if it is
        /// empty or fails the pattern.
        /// </summary>
        private void OnGetIdentifyingCode()
        {
            byte[] imgByte;
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            // The pattern is anchored, so the whole text must be the address.
            if (string.IsNullOrEmpty(_mailAddress) || !Regex.IsMatch(_mailAddress, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))
            {
                this.ErrorMessage = "邮箱地址不正确";
                return ;
            }
            worker.DoWork += (s, e) =>
            {
                // Opens a registration session for the address; the session call fills in the
                // image bytes.
                ErrorCode errCode = ServerHelper.ClientManager.CreateRegisterSession(_mailAddress, out imgByte);
                if (errCode == ErrorCode.Success)
                {
                    CanExecute = false;
                    // Counts from 60 down to 1 with a one-second sleep per step, so the caption
                    // shows "60", "59" … "1" for about a minute. The wait blocks only the worker
                    // thread.
                    for (int count = 60; count > 0; count--)
                    {
                        GetVerStr = "" + count;
                        System.Threading.Thread.Sleep(1000);
                    }
                    CanExecute = true;
                    GetVerStr = "获取";
                }
                else
                {
                    // On failure the control stays enabled and the server error is shown at once.
                    CanExecute = true;
                    this.ErrorMessage = EnumMapping.ErrorCodeToStr(errCode);
                }
                e.Cancel = true;
            };
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Validation stops at the first failed check, in this order: a missing PasswordBox
        /// (returns with no message), the address, password length, empty passwords, a mismatch,
        /// and an empty hint.
        /// </summary>
        private void OnRegister(object obj)
        {
            pb = obj as System.Windows.Controls.PasswordBox;
            if (pb == null) return;
            if (string.IsNullOrEmpty(_mailAddress) || !Regex.IsMatch(_mailAddress, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))
            {
                this.ErrorMessage = "邮箱地址不正确";
                return;
            }
            // The length check applies only to a non-empty PasswordAgain: "abc" gets the too-short
            // message, while "" falls through to the empty-password message.
            if (!string.IsNullOrEmpty(PasswordAgain) && PasswordAgain.Length < 8)
            {
                this.ErrorMessage = "密码长度不足8位";
                return;
            }
            if (string.IsNullOrEmpty(PasswordAgain) || string.IsNullOrEmpty(pb.Password))
            {
                this.ErrorMessage = "密码不能为空";
                return;
            }
            // Compares the plain-text PasswordBox content with the bound PasswordAgain string.
            if (PasswordAgain != pb.Password)
            {
                this.ErrorMessage = "两次密码不一致";
                return;
            }

            if (string.IsNullOrEmpty(Hint))
            {
                this.ErrorMessage = "暗示信息不能为空";
                return;
            }
            // The worker thread may not touch the PasswordBox, so its SecurePassword is read here.
            System.Security.SecureString pwd = pb.SecurePassword;
            BackgroundWorker worker = new BackgroundWorker();
            // Set before the worker starts; the finally block clears it even when Register throws.
            this.IsLoading = true;
            worker.DoWork += (se, e) => {
                try
                {
                    // This local shadows the field and reaches it only through the UserId property
                    // on success.
                    long userId;
                    ErrorCode errCode = ServerHelper.ClientManager.Register(MailVerCode, pwd, Hint, VerCode, ActVerCode, out userId);
                    if (errCode == ErrorCode.Success)
                    {
                        this.SuccessRegister = true;
                        this.UserId = userId;

                        // Fills in the login view's Id with the registered address so the user can
                        // log in next.
                        ViewModelFactory.GetViewModel<LoginUcVm>(true).Id = this.MailAddress;
                    }
                    // Runs on success too, so a success message from ErrorCodeToStr is also shown.
                    this.ErrorMessage = EnumMapping.ErrorCodeToStr(errCode);
                }
                catch (Exception ex) { this.ErrorMessage = ex.Message; }
                finally
                {
                    this.IsLoading = false;
                }
                e.Cancel = true;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Resets the form after use. pb is only set by OnRegister; before that there is no
        /// password box to clear.
        /// </summary>
        public void ClearData()
        {
            // Leaves Password, PasswordAgain, VerCode, ActVerCode and UserId unchanged.
            this.MailAddress="";
            this.SuccessRegister=false;
            this.MailVerCode ="";
            if (this.pb != null) this.pb.Clear();
            this.Hint = "";
        }
    }
}
