// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：通知。通知组按域保存，由用户编号范围组成；
// 通知发给其范围内同一域的用户。可发通知的账号由 NotificationSenders 给出（App.config 的同名设置）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    /// <summary>
    ///     发出的通知
    /// </summary>
    public sealed class Notification
    {
        public User Sender { get; set; }

        public string Message { get; set; }

        /// <summary>
        ///     发送时各通知组的名称和范围
        /// </summary>
        public List<NotificationGroup> Groups { get; set; }

        public uint CreationTime { get; set; }

        /// <summary>
        ///     推送到的用户，以及其中已取读的
        /// </summary>
        public HashSet<User> Receivers { get; set; }

        public HashSet<User> Readers { get; set; }
    }

    public partial class Server
    {
        private readonly List<string> m_NotificationSenders = new List<string>();
        private readonly Dictionary<long, List<NotificationGroup>> m_NotificationGroups = new Dictionary<long, List<NotificationGroup>>();
        private readonly List<Notification> m_Notifications = new List<Notification>();

        /// <summary>
        ///     可发通知的账号（邮箱），登录时据此设置 User.CanSendNotification
        /// </summary>
        public List<string> NotificationSenders
        {
            get { return m_NotificationSenders; }
        }

        /// <summary>
        ///     会话用户所在域的通知组
        /// </summary>
        private List<NotificationGroup> NotificationGroups(Call call)
        {
            List<NotificationGroup> groups;
            long domainID = call.Session.User.DomainID;
            if (!m_NotificationGroups.TryGetValue(domainID, out groups)) m_NotificationGroups[domainID] = groups = new List<NotificationGroup>();
            return groups;
        }

        private static NotificationGroup ReadNotificationGroup(BinaryReader reader, long groupID)
        {
            NotificationGroup group = new NotificationGroup { GroupID = groupID, GroupName = Call.ReadString(reader) };
            for (int count = reader.ReadUInt16(); count > 0; count--) group.RangeList.Add(new Range(reader.ReadInt64(), reader.ReadInt64()));
            return group;
        }

        private static void WriteNotificationGroup(Call call, NotificationGroup group)
        {
            call.WriteString(group.GroupName);
            call.Writer.Write((ushort)group.RangeList.Count);
            foreach (Range range in group.RangeList)
            {
                call.Writer.Write(range.From);
                call.Writer.Write(range.To);
            }
        }

        /// <summary>
        ///     本域用户的编号范围：按编号排列的用户中，不夹有别的域用户的每一段
        /// </summary>
        [Command(CommandCode.GetRangeListArg, Access.Login)]
        private ErrorCode GetRangeList(Call call)
        {
            List<Range> ranges = new List<Range>();
            bool open = false;
            foreach (User user in m_Users.Values.Where(u => u.Active).OrderBy(u => u.ID))
            {
                bool inDomain = user.DomainID == call.Session.User.DomainID;
                if (inDomain && open) ranges[ranges.Count - 1] = new Range(ranges[ranges.Count - 1].From, user.ID);
                else if (inDomain) ranges.Add(new Range(user.ID, user.ID));
                open = inDomain;
            }
            call.Writer.Write((ushort)ranges.Count);
            foreach (Range range in ranges)
            {
                call.Writer.Write(range.From);
                call.Writer.Write(range.To);
            }
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateNotificationGroupArg, Access.Login)]
        private ErrorCode CreateNotificationGroup(Call call)
        {
            NotificationGroup group = ReadNotificationGroup(call.Reader, NextID());
            NotificationGroups(call).Add(group);
            call.Writer.Write(group.GroupID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ModifyNotificationGroupArg, Access.Login)]
        private ErrorCode ModifyNotificationGroup(Call call)
        {
            NotificationGroup group = ReadNotificationGroup(call.Reader, call.Reader.ReadInt64());
            List<NotificationGroup> groups = NotificationGroups(call);
            int index = groups.FindIndex(g => g.GroupID == group.GroupID);
            if (index < 0) return ErrorCode.InvalidParameters;
            groups[index] = group;
            return ErrorCode.Success;
        }

        [Command(CommandCode.DeleteNotificationGroupArg, Access.Login)]
        private ErrorCode DeleteNotificationGroup(Call call)
        {
            long groupID = call.Reader.ReadInt64();
            return NotificationGroups(call).RemoveAll(g => g.GroupID == groupID) > 0 ? ErrorCode.Success : ErrorCode.InvalidParameters;
        }

        [Command(CommandCode.GetNotificationGroupListArg, Access.Login)]
        private ErrorCode GetNotificationGroupList(Call call)
        {
            List<NotificationGroup> groups = NotificationGroups(call);
            call.Writer.Write(groups.Count);
            foreach (NotificationGroup group in groups)
            {
                call.Writer.Write(group.GroupID);
                WriteNotificationGroup(call, group);
            }
            return ErrorCode.Success;
        }

        /// <summary>
        ///     发通知给各组范围内本域的其他用户，只有登录时 CanSendNotification 的用户可发
        /// </summary>
        [Command(CommandCode.SendNotificationArg, Access.Login)]
        private ErrorCode SendNotification(Call call)
        {
            User sender = call.Session.User;
            if (!sender.CanSendNotification) return ErrorCode.命令不受理;
            BinaryReader reader = call.Reader;
            string message = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
            List<NotificationGroup> groups = new List<NotificationGroup>();
            for (int count = reader.ReadUInt16(); count > 0; count--)
            {
                long groupID = reader.ReadInt64();
                NotificationGroup group = NotificationGroups(call).Find(g => g.GroupID == groupID);
                if (group == null) return ErrorCode.InvalidParameters;
                groups.Add(group);
            }
            m_Notifications.Add(new Notification
            {
                Sender = sender,
                Message = message,
                Groups = groups,
                CreationTime = Function.LocalToUtcDateTime(DateTime.Now),
                Receivers = new HashSet<User>(m_Users.Values.Where(u => u.Active && u != sender && u.DomainID == sender.DomainID
                    && groups.Any(g => g.RangeList.Any(r => r.From <= u.ID && u.ID <= r.To)))),
                Readers = new HashSet<User>()
            });
            return ErrorCode.Success;
        }

        /// <summary>
        ///     会话用户发出或收到的、在时间范围内的通知，按发出先后分页；标题为发送者的账号。收到的通知取读后计为已读
        /// </summary>
        [Command(CommandCode.GetNotificationListArg, Access.Login)]
        private ErrorCode GetNotificationList(Call call)
        {
            BinaryReader reader = call.Reader;
            uint start = reader.ReadUInt32();
            uint stop = reader.ReadUInt32();
            long startIndex = reader.ReadInt64();
            long maxCount = reader.ReadInt64();
            User user = call.Session.User;
            List<Notification> list = m_Notifications.Where(n => (n.Sender == user || n.Receivers.Contains(user)) && start <= n.CreationTime && n.CreationTime <= stop)
                .Skip((int)Math.Min(startIndex, int.MaxValue)).Take((int)Math.Min(maxCount, int.MaxValue)).ToList();
            call.Writer.Write(list.Count);
            foreach (Notification notification in list)
            {
                if (notification.Receivers.Contains(user)) notification.Readers.Add(user);
                byte[] message = Encoding.UTF8.GetBytes(notification.Message);
                call.WriteString(notification.Sender.Email);
                call.Writer.Write((ushort)message.Length);
                call.Writer.Write(message);
                call.Writer.Write((ushort)notification.Groups.Count);
                foreach (NotificationGroup group in notification.Groups) WriteNotificationGroup(call, group);
                call.Writer.Write(notification.CreationTime);
                call.Writer.Write(notification.Receivers.Count);
                call.Writer.Write(notification.Readers.Count);
            }
            return ErrorCode.Success;
        }
    }
}
