/*
 * Group chat view that redraws its FlowDocument from the local message store when it loads, when
 * the server raises a system message, and when a group message is sent. RefreshMessage clears
 * every block and fetches the group's messages through GetGroupMessage(15, id). It then writes
 * time separators, system notices, or sender-plus-bubble paragraph pairs, and scrolls to the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.ViewModelUC;
using System.Windows.Threading;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.Converters;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// TalkGroupUC.xaml 的交互逻辑
    /// </summary>
    public partial class TalkGroupUC : UserControl
    {
        /// <summary>
        /// The ID is parsed as a long before querying. An empty ID skips the query, so the view
        /// draws nothing.
        /// </summary>
        string groupID = string.Empty;
        object TagGroup = null;

        /// <summary>
        /// Every instance subscribes to the server's system messages and to the static send event
        /// until it is unloaded. Each of them triggers a full redraw.
        /// </summary>
        public TalkGroupUC(object group, string id)
        {
            InitializeComponent();
            TagGroup = group;
            groupID = id;
            this.DataContext = ViewModelFactory.GetViewModel<TalkGroupUcVM>(new object[] { group }, id, false);
            this.Loaded += (s, e) =>
                {
                    // Loaded fires again whenever the control is re-added to a tree, so the redraw
                    // and refocus happen then as well.
                    messageBox.Focus();
                    RefreshMessage();
                };
            this.Unloaded += (s, e) =>
                {
                    // The send event is static, so without this removal its delegate would keep
                    // this control alive and keep redrawing it after it leaves the screen.
                    ServerHelper.Server.SystemMessageEvent -= Server_SystemMessageEvent;
                    TalkGroupUcVM.GroupMessageSended -= TalkGroupUcVM_GroupMessageSended;
                };
            ServerHelper.Server.SystemMessageEvent += new SystemMessageEventHandle(Server_SystemMessageEvent);
            TalkGroupUcVM.GroupMessageSended += TalkGroupUcVM_GroupMessageSended;

        }

        private void TalkGroupUcVM_GroupMessageSended()
        {
            RefreshMessage();
        }

        /// <summary>
        /// The message itself is ignored. Any system message triggers a full reload of this group's
        /// history.
        /// </summary>
        void Server_SystemMessageEvent(GPClient.Message.BaseGroupUserMessage message)
        {
            RefreshMessage();
        }

        public void RefreshMessage()
        {
            // Invoke runs the redraw synchronously on the control's UI thread, so callers on any
            // thread can use it and wait until it finishes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                talkList.Document.Blocks.Clear();
                List<GroupMessageInfo> list = null;
                if (!string.IsNullOrEmpty(groupID))
                {
                    try
                    {
                        // A non-numeric groupID makes long.Parse throw. That error, like a store
                        // failure, is logged and shown in a message box.
                        list = ServerHelper.sqlHelper.GetGroupMessage(15, long.Parse(groupID));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLinInfo(ex.Message);
                        MessageBox.Show(ex.Message);
                    }
                }
                // A failed or skipped query falls back to an empty list, so the loop adds nothing
                // and only the scroll runs.
                if (list == null)
                    list = new List<GroupMessageInfo>();
                // time holds the last separator shown, to the minute, and starts as now on the
                // first pass. Example with now at 10:00: a message at 09:50 is 10 minutes off, so
                // it shows "09:50" and becomes the marker. A message at 09:52 is 2 minutes off and
                // gets no separator. A message at 09:54 is 4 minutes from the 09:50 marker and
                // gets one.
                string time = string.Empty;

                foreach (GroupMessageInfo info in list)
                {
                    if (string.IsNullOrEmpty(time))
                        time = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    // Because of Math.Abs, messages before and after the marker both count.
                    // Seconds are dropped from the marker, so a message at 10:03:50 against a
                    // 10:00 marker is 3.83 minutes away and gets a separator.
                    TimeSpan ts = info.CreationTime.Subtract(Convert.ToDateTime(time));
                    if (Math.Abs(ts.TotalMinutes) > 3)
                    {
                        time = info.CreationTime.ToString("yyyy-MM-dd HH:mm");
                        Paragraph para = new Paragraph();
                        // FindResource throws if a key is missing, and only the query above sits
                        // inside the try block.
                        para.Style = this.FindResource("talk_MessageInfo_sys") as Style;
                        Run run = new Run();
                        run.Text = time;
                        para.Inlines.Add(run);
                        talkList.Document.Blocks.Add(para);
                    }
                    // Every type other than GroupMessage is drawn as a system-style line. Types
                    // other than ExitGroup and JoinGroup produce an empty line.
                    if (info.SysMessageType != "GroupMessage")
                    {
                        string content = "";
                        if (info.SysMessageType == "ExitGroup")
                        {
                            content = info.UserNikeName + "已退出群";
                        }
                        else if (info.SysMessageType == "JoinGroup")
                        {
                            content = info.UserNikeName + "申请加入群";
                        }

                        Paragraph para = new Paragraph();
                        para.Style = this.FindResource("talk_MessageInfo_sys") as Style;
                        Run run = new Run();
                        run.Text = content;
                        para.Inlines.Add(run);
                        talkList.Document.Blocks.Add(para);
                    }
                    else
                    {
                        // A regular message becomes two paragraphs: a header holding the avatar
                        // and nickname, then the text in a wrapping TextBlock inside a styled
                        // label.
                        Paragraph senderPara = new Paragraph();
                        Label nikeLb = new Label();
                        // The -36 top margin matches the 36-unit avatar height set below.
                        nikeLb.Margin = new Thickness(0, -36, 0, 0);
                        nikeLb.FontSize = 12;
                        nikeLb.Foreground = Brushes.Gray;
                        nikeLb.Content = info.UserNikeName;
                        Image img = new Image();
                        img.Height = 36;
                        img.Width = 36;
                        IdToHeadImgConverter converter = new IdToHeadImgConverter();
                        // The converter is called directly with no target type, parameter or
                        // culture. If it returns anything other than a BitmapImage, the as-cast
                        // leaves the image empty.
                        img.Source = converter.Convert(info.UserID, null, null, null) as BitmapImage;
                        Paragraph para = new Paragraph();
                        Label messageLb = new Label();
                        TextBlock content = new TextBlock();
                        content.TextWrapping = TextWrapping.Wrap;
                        content.Text = info.MessageStr;
                        messageLb.Content = content;
                        // When the UserID equals ServerHelper.UserId, the nickname goes before the
                        // avatar and the "my" and right-pop styles apply. Otherwise the avatar
                        // comes first and the left-pop styles apply.
                        if (ServerHelper.UserId == info.UserID)
                        {
                            senderPara.Inlines.Add(nikeLb);
                            senderPara.Inlines.Add(img);
                            senderPara.Style = this.FindResource("talk_PersionalInfo_my") as Style;
                            para.Style = this.FindResource("talk_MessageInfo_my") as Style;
                            messageLb.Style = this.FindResource("talk_lable_pop_right") as Style;
                        }
                        else
                        {
                            senderPara.Inlines.Add(img);
                            senderPara.Inlines.Add(nikeLb);
                            senderPara.Style = this.FindResource("talk_PersionalInfo") as Style;
                            para.Style = this.FindResource("talk_MessageInfo") as Style;
                            messageLb.Style = this.FindResource("talk_lable_pop_left") as Style;
                        }
                        para.Inlines.Add(messageLb);
                        talkList.Document.Blocks.Add(senderPara);
                        talkList.Document.Blocks.Add(para);
                    }
                }

                // Scrolling after the rebuild keeps the newest message in view.
                talkList.ScrollToEnd();
            }));
        }

    }
}
