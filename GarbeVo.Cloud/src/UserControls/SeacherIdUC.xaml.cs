/*
 * Code-behind for the search-by-ID panel; it loads its layout and binds to the SeacherIdUcVM from
 * ViewModelFactory.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 按ID查找群并申请加入
    /// </summary>
    public partial class SeacherIdUC : UserControl
    {
        public SeacherIdUC()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel<SeacherIdUcVM>(false);
        }
    }
}
