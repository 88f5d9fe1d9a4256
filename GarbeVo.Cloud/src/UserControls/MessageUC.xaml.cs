/*
 * Message control with a Message dependency property whose change callback copies each new value
 * straight into messageTb's text.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// MessageUC.xaml 的交互逻辑
    /// </summary>
    public partial class MessageUC : UserControl
    {
        public MessageUC()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MessageProperty =
           DependencyProperty.Register("Message", typeof(string), typeof(MessageUC),
           new PropertyMetadata(new PropertyChangedCallback(MessageChanged)));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The callback is static because PropertyMetadata requires it, and the sender is the
        /// instance whose value changed. WPF calls it only when the value actually differs, so
        /// setting the same string twice does nothing.
        /// </summary>
        public static void MessageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MessageUC uc = sender as MessageUC;
            uc.messageTb.Text = (string)e.NewValue;
        }
    }
}
