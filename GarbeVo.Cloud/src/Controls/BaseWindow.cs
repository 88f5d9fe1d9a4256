using System.Windows;

namespace GarbeVo.Cloud.Controls
{
    /// <summary>
    /// 弹出窗口的基类
    /// </summary>
    public class BaseWindow : Window
    {
        private bool canMax = true;
        private bool canMin = true;

        public BaseWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// 能否最大化（可调整大小）
        /// </summary>
        public bool CanMax
        {
            get { return canMax; }
            set { canMax = value; SetResizeMode(); }
        }

        /// <summary>
        /// 能否最小化
        /// </summary>
        public bool CanMin
        {
            get { return canMin; }
            set { canMin = value; SetResizeMode(); }
        }

        /// <summary>
        /// 图标是否显示；不显示时用无图标的工具窗口样式
        /// </summary>
        public Visibility IconVisible
        {
            get { return WindowStyle == WindowStyle.ToolWindow ? Visibility.Collapsed : Visibility.Visible; }
            set { WindowStyle = value == Visibility.Visible ? WindowStyle.SingleBorderWindow : WindowStyle.ToolWindow; }
        }

        private void SetResizeMode()
        {
            ResizeMode = canMax ? ResizeMode.CanResize : (canMin ? ResizeMode.CanMinimize : ResizeMode.NoResize);
        }
    }
}
