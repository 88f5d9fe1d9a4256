/*
 * Shows a one-line text input as the content of an OkCanleWindow. ShowDialog puts the tip label
 * above a text box prefilled with the given text and runs the inherited dialog with OK and Cancel
 * buttons. It returns the typed text only when the result is OK, and null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.Controls
{
    /// <summary>
    /// 输入一行文字的对话框
    /// </summary>
    public class TextBoxWindow : OkCanleWindow
    {
        private readonly string tip;

        public TextBoxWindow(string tip, string title)
        {
            this.tip = tip;
            Title = title;
        }

        /// <summary>
        /// 以text为初值；确定时返回输入的文字，否则返回null
        /// </summary>
        public string ShowDialog(string text)
        {
            TextBox textBox = new TextBox { Text = text, Margin = new Thickness(8, 4, 8, 0) };
            StackPanel content = new StackPanel();
            content.Children.Add(new TextBlock { Text = tip, Margin = new Thickness(8, 8, 8, 0) });
            content.Children.Add(textBox);
            // Focus is set on Loaded so the caret lands in the text box once the window is shown.
            Loaded += (s, e) => textBox.Focus();
            object data;
            return ShowDialog(Title, MsgBoxBtn.OkCancel, new ContentControl { Content = content }, out data, false) == CustomDialogResult.OK ? textBox.Text : null;
        }
    }
}
