/*
 * Feeds the group home page: it keeps the group passed in, loads the group picture from a cached
 * middle-size image file or falls back to the default head image, turns the group type into text,
 * and opens EditHeadUC to change the picture.
 */
using System.IO;
using System.Windows.Media.Imaging;
using GPClient.Entity;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.UserControls;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群主页：群资料和群头像，可修改群头像
    /// </summary>
    public class GroupHomeUcVM : CustomViewModel
    {
        private ClientGroupInfo group;
        private BitmapSource groupPicture;

        public GroupHomeUcVM(ClientGroupInfo group)
        {
            this.group = group;
            EditPictureCommand = new RelayCommand(OnEditPicture);
            // 群列表加载时已下载的中图
            string path = ServerHelper.Server.userHeadMiddleImagePath + group.GroupID + "_group.jpg";
            // The path is the middle-image folder plus "<GroupID>_group.jpg", so group 1024 reads
            // "1024_group.jpg"; when that file is missing, the default head image is shown.
            GroupPicture = File.Exists(path) ? ImageHelper.BytesToBitmapImage(File.ReadAllBytes(path)) : ServerHelper.DefaultHeadImage;
        }

        /// <summary>
        /// 群资料
        /// </summary>
        public ClientGroupInfo Group
        {
            get { return group; }
        }

        /// <summary>
        /// 群类型说明
        /// </summary>
        public string GroupTypeStr
        {
            get { return EnumMapping.GroupTypeToStr(group.GroupType); }
        }

        /// <summary>
        /// 群头像
        /// </summary>
        public BitmapSource GroupPicture
        {
            get { return groupPicture; }
            set { groupPicture = value; RaisePropertyChanged("GroupPicture"); }
        }

        /// <summary>
        /// 修改群头像命令
        /// </summary>
        public RelayCommand EditPictureCommand { get; private set; }

        private void OnEditPicture()
        {
            // EditHeadUC receives the group, its ID as text and true; this method does not reload
            // GroupPicture after the dialog.
            ShowHelper.ShowDialogUc<EditHeadUC>("修改群头像", new object[] { group, group.GroupID.ToString(), true });
        }
    }
}
