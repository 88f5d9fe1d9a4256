/*
 * Creates, edits and deletes notification groups built from user-ID ranges, and sends a
 * notification from the account added to fixture.Server's allowed senders. The sender's groups
 * decide who may read the notification. The sender's listing shows a read count of 0, and the
 * reader's later listing shows 1.
 */
using System;
using System.Collections.Generic;
using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The notification jobs through ClienManager against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class NotificationTests
    {
        private readonly ServerFixture fixture;

        public NotificationTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void NotificationGroupIsCreatedModifiedAndDeleted()
        {
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                List<Range> ranges;
                List<NotificationGroup> groups;
                long groupID;
                Assert.Equal(ErrorCode.Success, manager.GetRangeList(out ranges));
                // The ranges on offer cover the user's own ID, so a group built from all of them
                // includes the user.
                Assert.Contains(ranges, r => r.From <= manager.UserID && manager.UserID <= r.To);
                Assert.Equal(ErrorCode.Success, manager.CreateNotificationGroup("全体", ranges, out groupID));
                // The modification replaces both the name and the range list, narrowing the group
                // to this user alone.
                Assert.Equal(ErrorCode.Success, manager.ModifyNotificationGroup(groupID, "me", new List<Range> { new Range(manager.UserID, manager.UserID) }));

                Assert.Equal(ErrorCode.Success, manager.GetNotificationGroupList(out groups));
                // Assert.Single also requires that the account owns no other notification group.
                NotificationGroup group = Assert.Single(groups);
                Range range = Assert.Single(group.RangeList);
                Assert.Equal(new object[] { groupID, "me", manager.UserID, manager.UserID }, new object[] { group.GroupID, group.GroupName, range.From, range.To });

                Assert.Equal(ErrorCode.Success, manager.DeleteNotificationGroup(groupID));
                Assert.Equal(ErrorCode.Success, manager.GetNotificationGroupList(out groups));
                Assert.Empty(groups);
                manager.Logout();
            }
        }

        [Fact]
        public void OnlyAnAllowedSenderNotifiesAndBothSidesListTheNotification()
        {
            // The email is added before either login and is never removed, so afterwards only the
            // second account reports CanSendNotification, in this and later tests.
            fixture.Server.NotificationSenders.Add(SecondAccount.Email(fixture));
            using (ClienManager reader = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager sender = SecondAccount.LogIn(fixture))
            {
                long groupID;
                List<NotificationInfo> list;
                Assert.False(reader.CanSendNotification);
                Assert.True(sender.CanSendNotification);
                Assert.Equal(ErrorCode.Success, sender.CreateNotificationGroup("reader", new List<Range> { new Range(reader.UserID, reader.UserID) }, out groupID));
                Assert.Equal(ErrorCode.命令不受理, reader.SendNotification("not mine", new[] { groupID }));
                Assert.Equal(ErrorCode.Success, sender.SendNotification("会议改到三点", new[] { groupID }));

                // The window runs one minute either side of now, so it contains the notification
                // just sent.
                DateTime from = DateTime.Now.AddMinutes(-1), to = DateTime.Now.AddMinutes(1);
                Assert.Equal(ErrorCode.Success, sender.GetNotificationList(from, to, 0, 10, SelectType.IncludeTime, out list));
                NotificationInfo info = Assert.Single(list);
                // The title is the sender's email, the single target group keeps its name and
                // range, and it has been pushed once and read by nobody yet.
                Assert.Equal(new object[] { sender.UserEmail, "会议改到三点", "reader", 1, 0 }, new object[] { info.Title, info.Message, Assert.Single(info.GroupList).GroupName, info.PushCount, info.ReadCount });
                Assert.Equal(reader.UserID, Assert.Single(info.GroupList[0].RangeList).From);
                Assert.Equal(ErrorCode.Success, reader.GetNotificationList(from, to, 0, 10, SelectType.IncludeTime, out list));
                Assert.Equal(1, Assert.Single(list).ReadCount);

                // The group is deleted before logout, so the second account keeps no notification
                // group on the shared server.
                Assert.Equal(ErrorCode.Success, sender.DeleteNotificationGroup(groupID));
                reader.Logout();
                sender.Logout();
            }
        }
    }
}
