using System.Windows;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud
{
    /// <summary>
    /// 程序从登录窗口开始，登录后切换到主窗口
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            NavWindowHelper.CurrNavWindowHelper.ChangeLoginWindow(SetWindowState.Show);
        }
    }
}
