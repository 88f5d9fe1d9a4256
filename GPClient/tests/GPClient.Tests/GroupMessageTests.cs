/*
 * Sends group chat messages from the group master and checks how the other member receives,
 * receipts and deletes them. Send encrypts the text with the group's AES key and sends it with its
 * plain length. GroupTests.Fetch returns messages not yet fetched, while History lists the stored
 * ones whatever their fetch or receipt state.
 */
using System;
using System.Linq;
using System.Text;
using GPClient.Message;
using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// Group chat and the system messages through ClienManager against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class GroupMessageTests
    {
        private readonly ServerFixture fixture;

        public GroupMessageTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static long Send(ClienManager sender, long groupID, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text), encrypted;
            long messageID;
            uint time;
            Assert.Equal(ErrorCode.Success, sender.EncryptGroupAesData(groupID, data, out encrypted));
            // The plain length travels with the ciphertext because the receiver hands it back to
            // DecryptGroupAesData, as the first test does.
            Assert.Equal(ErrorCode.Success, sender.SendGroupMessage(groupID, (ushort)data.Length, encrypted, out messageID, out time));
            return messageID;
        }

        private static long[] History(ClienManager manager, long groupID)
        {
            BaseMessage[] messages;
            Assert.Equal(ErrorCode.Success, manager.GetHistorySystemMessage(DateTime.MinValue, DateTime.Now, 0, 100, SelectType.IncludeTime, true, out messages));
            // Cast, unlike OfType, throws on any message that is not a BaseGroupUserMessage, so
            // every history entry must be one; the GroupID filter ignores other groups on the
            // shared server.
            return messages.Cast<BaseGroupUserMessage>().Where(m => m.GroupID == groupID).Select(m => m.MessageID).ToArray();
        }

        [Fact]
        public void GroupMessageReachesTheOtherMembersOnce()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = GroupTests.CreateGroup(owner, "chat");
                GroupTests.Join(owner, member, groupID);
                // The nickname is set before sending, so the delivered message carries "boss" as
                // UserNikeName.
                Assert.Equal(ErrorCode.Success, owner.SetGroupMemberNikeName(groupID, "boss"));
                long messageID = Send(owner, groupID, "hello, 群");

                GroupMessage message = GroupTests.Fetch(member, groupID).OfType<GroupMessage>().Single();
                // The app compares with GroupMessageType and stores the name.
                Assert.True(message.MessageType == SystemMessageType.GroupMessageType);
                Assert.Equal("GroupMessage", message.MessageType.ToString());
                Assert.Equal(new object[] { messageID, owner.UserID, "boss", "chat" }, new object[] { message.MessageID, message.UserID, message.UserNikeName, message.GroupName });
                Assert.InRange(message.CreationTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
                byte[] text;
                Assert.Equal(ErrorCode.Success, member.DecryptGroupAesData(groupID, message.EncryptedMessage, message.EncryptedMessageLength, out text));
                Assert.Equal("hello, 群", Encoding.UTF8.GetString(text));

                // A fetched message is not returned again, and the sender gets no copy of its own
                // message.
                Assert.Empty(GroupTests.Fetch(member, groupID));
                Assert.Empty(GroupTests.Fetch(owner, groupID).OfType<GroupMessage>());
            }
        }

        [Fact]
        public void FetchedAndReceiptedMessagesStayInHistoryUntilDeleted()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = GroupTests.CreateGroup(owner, "history");
                GroupTests.Join(owner, member, groupID);
                long first = Send(owner, groupID, "first");
                long second = Send(owner, groupID, "second");

                Assert.Equal(ErrorCode.Success, member.SendReceipts(first));
                // No message has an ID 1000 past the last one sent, so that receipt is rejected
                // with InvalidParameters.
                Assert.Equal(ErrorCode.InvalidParameters, member.SendReceipts(second + 1000));
                // The receipted message is not fetched again; the rest come in ascending order.
                long[] fetched = GroupTests.Fetch(member, groupID).Select(m => m.MessageID).ToArray();
                // The first fetched message is the AllowJoin notice left by GroupTests.Join, which
                // came before both sends.
                long allowed = fetched[0];
                Assert.Equal(new[] { allowed, second }, fetched);
                // History lists newest first and still holds the fetched and the receipted
                // messages: second, first, then the join notice.
                Assert.Equal(new[] { second, first, allowed }, History(member, groupID));

                // Deleting the two chat messages leaves only the join notice in history.
                Assert.Equal(ErrorCode.Success, member.DeleteSystemMessage(first, second));
                Assert.Equal(new[] { allowed }, History(member, groupID));
            }
        }
    }
}
