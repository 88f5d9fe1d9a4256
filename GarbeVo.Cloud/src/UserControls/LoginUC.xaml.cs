/*
 * Login panel that takes its view model from ViewModelFactory and, once loaded, moves keyboard
 * focus to the ID box when it is empty or to pb when it already holds text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GarbeVo.Cloud.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// LoginUC.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUC : UserControl
    {
        public LoginUC()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel<LoginUcVm>(true);
            this.Loaded += (s, e) =>
            {
                // Focus is set in Loaded because elements cannot take focus until they are in a
                // live visual tree. By then any bound ID has been filled in, which this test
                // depends on.
                if (string.IsNullOrEmpty(tbId.Text))
                {
                    tbId.Focus();
                }
                else
                {
                    pb.Focus();
                }
            };
        }

    }
}
