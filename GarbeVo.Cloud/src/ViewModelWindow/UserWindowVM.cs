using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GarbeVo.Cloud.ViewModelWindow
{
    /// <summary>
    /// 用户登录窗口VM
    /// </summary>
    public class UserWindowVM : ViewModelBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserWindowVM()
        {
        }
    }
}
