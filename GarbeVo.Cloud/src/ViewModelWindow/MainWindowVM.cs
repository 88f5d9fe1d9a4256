using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Controls;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GarbeVo.Cloud.ViewModelWindow
{
    /// <summary>
    /// 主窗口VM
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindowVM()
        {
        }
    }
    
}
