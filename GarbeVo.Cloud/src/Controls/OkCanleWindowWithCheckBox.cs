using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.Controls
{
    /// <summary>
    /// 按钮旁带一个复选框的确定/取消对话框
    /// </summary>
    public class OkCanleWindowWithCheckBox : OkCanleWindow
    {
        /// <summary>
        /// checkText为空时复选框表示同时删除已下载的文件（调用处都是此意）
        /// </summary>
        public CheckBoxDialogResult ShowDialog(string title, string checkText, MsgBoxBtn okCancle, Control content, out object data, bool isTip)
        {
            CheckBox checkBox = new CheckBox
            {
                Content = string.IsNullOrEmpty(checkText) ? "同时删除已下载的文件" : checkText,
                VerticalAlignment = VerticalAlignment.Center
            };
            AddBeforeButtons(checkBox);
            switch (ShowDialog(title, okCancle, content, out data, isTip))
            {
                case CustomDialogResult.OK:
                    return checkBox.IsChecked == true ? CheckBoxDialogResult.OKWithChecked : CheckBoxDialogResult.OK;
                case CustomDialogResult.Cancel:
                    return CheckBoxDialogResult.Cancel;
                default:
                    return CheckBoxDialogResult.None;
            }
        }
    }
}
