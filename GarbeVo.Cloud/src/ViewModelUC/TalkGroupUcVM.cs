/*
 * Sends text typed into a group chat. The text is UTF-8 encoded, encrypted with the group's key
 * and sent to the server, then stored in the local database with the server's timestamp. Only
 * after that insert is the input cleared and the static event raised, so subscribers that redraw
 * from the database see the new message.
 */
using System;
using System.Text;
using GPClient.Entity;
using GPClient.Message;
using GPCommon;
using GPProtocol;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 群聊天：发送群消息；聊天记录由TalkGroupUC从本地数据库显示
    /// </summary>
    public class TalkGroupUcVM : CustomViewModel
    {
        /// <summary>
        /// 群消息发送成功
        /// </summary>
        public static event Action GroupMessageSended;

        private ClientGroupInfo group;
        private string messageText;

        public TalkGroupUcVM(object group)
        {
            // The argument is untyped; anything other than a ClientGroupInfo leaves group null.
            this.group = group as ClientGroupInfo;
            SendMessageCommand = new RelayCommand(OnSendMessage);
        }

        /// <summary>
        /// 聊天的群
        /// </summary>
        public ClientGroupInfo Group
        {
            get { return group; }
        }

        /// <summary>
        /// 输入框中的消息
        /// </summary>
        public string MessageText
        {
            get { return messageText; }
            set { messageText = value; RaisePropertyChanged("MessageText"); }
        }

        /// <summary>
        /// 发送消息命令
        /// </summary>
        public RelayCommand SendMessageCommand { get; private set; }

        /// <summary>
        /// 以群AES密钥加密后发送；成功后存入本地数据库，并通知聊天框刷新
        /// </summary>
        private void OnSendMessage()
        {
            if (string.IsNullOrEmpty(MessageText))
            {
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(MessageText);
            byte[] encrypted;
            long messageId;
            // Initialized so it counts as assigned, since the send call that sets it is skipped
            // when encryption fails.
            uint messageTime = 0;
            ErrorCode code = ServerHelper.ClientManager.EncryptGroupAesData(group.GroupID, data, out encrypted);
            if (code == ErrorCode.Success)
            {
                code = ServerHelper.ClientManager.SendGroupMessage(group.GroupID, (ushort)data.Length, encrypted, out messageId, out messageTime);
            }
            // One check covers both steps: a failed encryption keeps its code and skips sending,
            // so either error reaches the dialog.
            if (code != ErrorCode.Success)
            {
                ShowHelper.MessageBoxDialog("提示", "发送失败：" + EnumMapping.ErrorCodeToStr(code), MsgBoxBtn.Ok);
                return;
            }
            // The row keeps the ciphertext with the plaintext byte count, and converts the
            // server's UTC time to local time.
            ServerHelper.sqlHelper.InsertGroupMessage(group.GroupID, group.GroupName, ServerHelper.UserId, SelfInfo.Nickname, Function.UtcToLocalDateTime(messageTime), SystemMessageType.GroupMessage.ToString(), encrypted, data.Length);
            MessageText = "";
            if (GroupMessageSended != null)
            {
                GroupMessageSended();
            }
        }
    }
}
