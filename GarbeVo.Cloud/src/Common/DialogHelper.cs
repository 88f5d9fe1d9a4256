/*
 * Shows a WPF window modally, owned by whichever window is in the foreground. GetTopWindow asks
 * Win32 for the foreground window handle and maps it back to a WPF Window through its HwndSource.
 * ShowDialog sets that window as the owner before showing the dialog.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 窗口对话框帮助类
    /// </summary>
    internal class DialogHelper
    {
        /// <summary>
        /// 获取当前活动窗口(顶层)的句柄
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();//获取当前活动窗口(顶层)的句柄
        /// <summary>
        /// 通过窗口句柄获取窗口
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        private static Window GetWindowFromHwnd(IntPtr hwnd)
        {
            try
            {
                // A handle that has no HwndSource in this process, a root that is not a Window, or
                // any exception all yield null.
                HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
                if (hwndSource != null)
                    return hwndSource.RootVisual as Window;
            }
            catch{}
            return null;
        }

        /// <summary>
        /// 获取当前顶层窗口
        /// </summary>
        /// <returns></returns>
        public static Window GetTopWindow()
        {
            var hwnd = GetForegroundWindow();

            return GetWindowFromHwnd(hwnd);
        }

        /// <summary>
        /// 显示对话框
        /// </summary>
        /// <param name="win"></param>
        public static void ShowDialog(Window win)
        {
            // When no WPF foreground window is found, Owner becomes null and the dialog is shown
            // without an owner.
            win.Owner = GetTopWindow();
            win.ShowInTaskbar = false;
            win.ShowDialog();
        }
    }
}
