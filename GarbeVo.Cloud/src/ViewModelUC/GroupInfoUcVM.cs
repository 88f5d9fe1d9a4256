/*
 * Exposes a save command for a group info dialog; the command starts as null and is supplied from
 * outside through the setter, which raises a change notification so that bound buttons pick it up.
 */
using GPClient.Entity;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群资料对话框；保存命令由EditGroupInfoUcVM设置
    /// </summary>
    public class GroupInfoUcVM : CustomViewModel
    {
        private RelayCommand saveGroupInfoCommand;

        public GroupInfoUcVM(ClientGroupInfo group)
        {
        }

        /// <summary>
        /// 保存群资料，由EditGroupInfoUcVM设置
        /// </summary>
        public RelayCommand SaveGroupInfoCommand
        {
            get { return saveGroupInfoCommand; }
            set
            {
                saveGroupInfoCommand = value;
                RaisePropertyChanged("SaveGroupInfoCommand");
            }
        }
    }
}
