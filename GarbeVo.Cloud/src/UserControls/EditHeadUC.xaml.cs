/*
 * Hosts the head picture editor. The group and then the isGroup flag are passed as constructor
 * arguments for an EditHeadUcVm from ViewModelFactory, together with the id and false, and the
 * result becomes the DataContext.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.ViewModelUC;
using GarbeVo.Cloud.Common;
using GPClient.Entity;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// EditHeadUC.xaml 的交互逻辑
    /// </summary>
    public partial class EditHeadUC : UserControl
    {
        public EditHeadUC(ClientGroupInfo group,string id,bool isGroup)
        {
            InitializeComponent();
            object[] constructorParameters = new object[] { group,isGroup };
            EditHeadUcVm vm = ViewModelFactory.GetViewModel<EditHeadUcVm>(constructorParameters, id, false);
            this.DataContext = vm;
        }
    }
}
