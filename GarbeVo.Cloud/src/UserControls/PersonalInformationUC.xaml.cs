/*
 * Shows a user's profile. The user id is the only constructor argument for a
 * PersonalInformationUcVm from ViewModelFactory, called with the id and true, and the result
 * becomes the DataContext.
 */
using System.Windows.Controls;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;
namespace GarbeVo.Cloud.UserControls
{
    
    /// <summary>
    /// PersonalInformation.xaml 的交互逻辑
    /// </summary>
    public partial class PersonalInformationUC : UserControl
    {
        public PersonalInformationUC(long userId,string id)
        {
            InitializeComponent();
            object[] constructorParameters = new object[] { userId };
            PersonalInformationUcVm vm = ViewModelFactory.GetViewModel<PersonalInformationUcVm>(constructorParameters,id, true);
            this.DataContext = vm;
        }
    }
}
