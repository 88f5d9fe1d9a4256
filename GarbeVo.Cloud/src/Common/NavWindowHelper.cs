using System.Windows;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 窗口状态
    /// </summary>
    public enum SetWindowState
    {
        Show,
        Hide,
        Close
    }

    /// <summary>
    /// 登录窗口与主窗口之间的切换
    /// </summary>
    public class NavWindowHelper
    {
        public static readonly NavWindowHelper CurrNavWindowHelper = new NavWindowHelper();

        private Window loginWindow;
        private Window mainWindow;

        /// <summary>
        /// 主窗口；显示时成为Application.Current.MainWindow
        /// </summary>
        public void ChangeMainWindow(SetWindowState state)
        {
            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
            }
            if (state == SetWindowState.Show)
            {
                Application.Current.MainWindow = mainWindow;
            }
            mainWindow = Change(mainWindow, state);
        }

        /// <summary>
        /// 登录窗口
        /// </summary>
        public void ChangeLoginWindow(SetWindowState state)
        {
            if (loginWindow == null)
            {
                loginWindow = new LoginWindow();
            }
            loginWindow = Change(loginWindow, state);
        }

        /// <summary>
        /// 关闭后返回null，下次使用时重新创建
        /// </summary>
        private static Window Change(Window window, SetWindowState state)
        {
            switch (state)
            {
                case SetWindowState.Show:
                    window.Show();
                    window.Activate();
                    return window;
                case SetWindowState.Hide:
                    window.Hide();
                    return window;
                default:
                    window.Close();
                    return null;
            }
        }
    }
}
