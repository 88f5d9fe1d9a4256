/*
 * Lets the user replace either a group's picture or their own head picture, chosen by the isGroup
 * flag passed to the constructor. The constructor loads the current image and a list of earlier
 * images from the local database. The user picks a history entry through SelectedImg or a new file
 * through OpenFileCommand, and either way HeadSource holds the candidate. UpdateHeadCommand
 * uploads the image it is passed. Only on success does it store the image in the local database,
 * write it to the local image file and close the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// EditHeadUc 的ViewModel
    /// </summary>
    public class EditHeadUcVm : CustomViewModel
    {
        /// <summary>
        /// Read only when isGroupHeader is true.
        /// </summary>
        private ClientGroupInfo groupInfo;
        private bool isGroupHeader;
        private BitmapSource headSource;
        private BitmapSource selectedImg;
        private ObservableCollection<BitmapSource> historyHeaders;
        public EditHeadUcVm(ClientGroupInfo group, bool isGroup)
        {
            this.groupInfo = group;
            this.isGroupHeader = isGroup;
            UpdateHeadCommand = new RelayCommand<BitmapSource>(OnUpdateHead);
            OpenFileCommand = new RelayCommand(OnOpenFileCommand);
            CancleCommand = new RelayCommand(OnCancle);
            if (isGroup)//如果是修改组头像
            {
                // The group image is kept on disk under the original-image path as
                // "<groupId>_group.jpg". If that file is missing, the default head image is shown.
                string filePath = ServerHelper.Server.userHeadOriginalImagePath + group.GroupID + "_group" + ".jpg";
                if (File.Exists(filePath))
                {
                    HeadSource = ImageHelper.BytesToBitmapImage(File.ReadAllBytes(filePath));
                }
                else
                {
                    HeadSource = ServerHelper.DefaultHeadImage;
                }
                // Each stored entry becomes one history item through SetHistoryHeaders.
                List<byte[]> ls = ServerHelper.sqlHelper.GetGroupHeader(7, group.GroupID);
                SetHistoryHeaders(ls);

            }
            else//如果修改个人头像
            {
                // Personal mode starts from the shared SelfHead image, which OnUpdateHead replaces
                // on success.
                HeadSource = CustomViewModel.SelfHead;
                List<byte[]> ls = ServerHelper.sqlHelper.GetHeader(7, ServerHelper.UserId);
                SetHistoryHeaders(ls);
            }
        }
        /// <summary>
        /// 更新头像命令
        /// </summary>
        public RelayCommand<BitmapSource> UpdateHeadCommand { get; private set; }

        /// <summary>
        /// 打开文件命令
        /// </summary>
        public RelayCommand OpenFileCommand { get; private set; }

        /// <summary>
        /// 取消命令
        /// </summary>
        public RelayCommand CancleCommand { get; private set; }

        /// <summary>
        /// 头像来源
        /// </summary>
        public BitmapSource HeadSource
        {
            get { return headSource; }
            set
            {
                headSource = value;
                RaisePropertyChanged("HeadSource");
            }
        }

        public BitmapSource SelectedImg
        {

            get { return selectedImg; }
            set
            {
                // Choosing a history entry also makes it the displayed candidate.
                selectedImg = value;
                HeadSource = selectedImg;
                RaisePropertyChanged("SelectedImg");
            }
        }

        public ObservableCollection<BitmapSource> HistoryHeaders
        {
            get { return historyHeaders; }
            set
            {
                historyHeaders = value;
                RaisePropertyChanged("HistoryHeaders");
            }
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        private void OnOpenFileCommand()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.png;*.jpg;*.gif;*.jpeg";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The file is loaded as a preview within 600 by 600. An image that failed to load,
                // or is under 110 pixels wide or high, is refused with a message, and HeadSource
                // stays as it was.
                Bitmap headBitmap = PreviewHelper.CreatePreview(openFileDialog.FileName, 600, 600);
                if (headBitmap != null && headBitmap.Width >= 110 && headBitmap.Height >= 110)
                {
                    HeadSource = ImageHelper.BitmapToBitmapSource(headBitmap);
                }
                else
                {
                    ShowHelper.MessageBoxDialog("提示", "请选择一个正常图片作为头像", MsgBoxBtn.Ok);
                }
                // The GDI+ bitmap is disposed on both branches, after HeadSource has been set from
                // it.
                if (headBitmap != null)
                    headBitmap.Dispose();
            }
        }

        /// <summary>
        /// 更新头像
        /// </summary>
        private void OnUpdateHead(BitmapSource source)
        {
            // The same byte array is uploaded, stored in the local database and written to disk.
            byte[] headBytes = ImageHelper.BitmapSourceToBytes(source);
            ErrorCode code;
            string filePath = null;
            if (isGroupHeader)//修改群头像
            {
                code = ServerHelper.ClientManager.SetGroupPicture(groupInfo.GroupID, headBytes);
                if (code == ErrorCode.Success)
                {
                    filePath = ServerHelper.Server.userHeadOriginalImagePath + groupInfo.GroupID + "_group" + ".jpg";
                    ServerHelper.sqlHelper.InsertGroupHeadImg(groupInfo.GroupID, headBytes);
                }
                else
                {
                    // On failure the method returns before any local write, so the view stays open
                    // for another try.
                    ShowHelper.MessageBoxDialog("提示", "修改头像失败：" + EnumMapping.ErrorCodeToStr(code));
                    return;
                }
            }
            else//修改个人头像
            {
                code = ServerHelper.ClientManager.SetHeadPortrait(headBytes);
                if (code == ErrorCode.Success)
                {
                    CustomViewModel.SelfHead = source;

                    // Personal images go to the big-image path named by user id; group images go
                    // to the original-image path that the constructor reads.
                    filePath = ServerHelper.Server.userHeadBigImagePath + ServerHelper.UserId + ".jpg";
                    ServerHelper.sqlHelper.InsertHeadImg(ServerHelper.UserId, headBytes);
                }
                else
                {
                    ShowHelper.MessageBoxDialog("提示", "修改头像失败：" + EnumMapping.ErrorCodeToStr(code));
                    return;
                }
            }
            if (filePath != null)
            {
                // FileMode.Create creates the file or overwrites an existing one.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(headBytes, 0, headBytes.Length);
                    fs.Flush();
                    fs.Close();

                }
            }
            OnClose(this);
        }

        private void SetHistoryHeaders(List<byte[]> ls)
        {
            // The collection is created on first use; later calls append to it.
            if (this.HistoryHeaders == null)
            {
                HistoryHeaders = new ObservableCollection<BitmapSource>();
            }
            foreach (byte[] item in ls)
            {
                try
                {
                    // Entries that fail to decode are logged to the console and skipped, so the
                    // list can hold fewer images than the rows returned.
                    HistoryHeaders.Add(ImageHelper.BytesToBitmapImage(item));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        private void OnCancle()
        {
            // Closing also drops the cached EditGroupInfoUcVM. Its key is the group id in group
            // mode and the user id otherwise.
            OnClose(this);
            if (isGroupHeader)
            {
                ViewModelFactory.ReMoveCacheVm<EditGroupInfoUcVM>(groupInfo.GroupID.ToString()); 
            }
            else
            {
                ViewModelFactory.ReMoveCacheVm<EditGroupInfoUcVM>(ServerHelper.UserId.ToString());
            }
        }
    }
}
