/*
 * Checks friend groups and friend requests through ClienManager, with the fixture's account as
 * asker and a second user as friend. Names and remarks go to the server as ciphertext beside their
 * plain byte length, and are read back decrypted to compare. A request stays pending until the
 * friend accepts or rejects it. An accepted friendship lists each user on the other's side, with
 * that side's own remark and group.
 */
using System.Collections.Generic;
using System.Text;
using GPClient.Entity;
using GPProtocol;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The friend jobs through ClienManager between two users against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class FriendTests
    {
        private readonly ServerFixture fixture;

        public FriendTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Asks userID for friendship with a remark encrypted by the asker's data key.
        /// </summary>
        private static ErrorCode AddFriend(ClienManager manager, long userID, long groupID, string remark)
        {
            // (byte)remark.Length is the plain length sent beside the ciphertext. The callers pass
            // ASCII remarks, whose character and byte counts agree, and the greeting "hello" is 5
            // bytes.
            return manager.AddFriend(userID, groupID, (byte)remark.Length, SecondAccount.Encrypt(manager, remark), 5, SecondAccount.Encrypt(manager, "hello"));
        }

        private static ClientFriendInfo SingleFriend(ClienManager manager)
        {
            List<ClientFriendInfo> friends;
            Assert.Equal(ErrorCode.Success, manager.GetFriendList(out friends));
            // Assert.Single fails unless exactly one friend is listed, and returns that one.
            return Assert.Single(friends);
        }

        [Fact]
        public void FriendGroupIsCreatedListedAndDeleted()
        {
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                long groupID;
                List<ClientFriendGroupInfo> groups;
                // The length sent is the UTF-8 byte count, 6 for these two characters, not the
                // character count.
                byte[] name = Encoding.UTF8.GetBytes("同学");
                Assert.Equal(ErrorCode.Success, manager.CreateFriendGroup((byte)name.Length, manager.EncryptAesData(name), out groupID));
                Assert.Equal(ErrorCode.Success, manager.GetFriendGroupList(out groups));
                ClientFriendGroupInfo group = Assert.Single(groups);
                Assert.Equal(groupID, group.ID);
                // Decrypting with the stored length gives back exactly the original name bytes.
                Assert.Equal(name, manager.DecryptAesData(group.EncryptedGroupName, group.EncryptedGroupNameLength));

                Assert.Equal(ErrorCode.Success, manager.DeleteFriendGroup(groupID));
                Assert.Equal(ErrorCode.Success, manager.GetFriendGroupList(out groups));
                Assert.Empty(groups);
                // Deleting a group ID that no longer exists is refused with InvalidParameters.
                Assert.Equal(ErrorCode.InvalidParameters, manager.DeleteFriendGroup(groupID));
                manager.Logout();
            }
        }

        [Fact]
        public void AcceptedRequestMakesBothFriendsUntilOneDeletesTheOther()
        {
            using (ClienManager asker = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager friend = SecondAccount.LogIn(fixture))
            {
                long groupID;
                List<ClientFriendInfo> friends;
                // Group name "work" has 4 bytes, and the new group receives the asker's side of
                // the friendship.
                Assert.Equal(ErrorCode.Success, asker.CreateFriendGroup(4, SecondAccount.Encrypt(asker, "work"), out groupID));
                Assert.Equal(ErrorCode.Success, AddFriend(asker, friend.UserID, groupID, "Bob"));
                // Group 0 leaves the asker in no group on the friend's side, and the remark is 5
                // bytes long.
                Assert.Equal(ErrorCode.Success, friend.AcceptFriendRequest(asker.UserID, 0, 5, SecondAccount.Encrypt(friend, "Alice")));

                ClientFriendInfo info = SingleFriend(asker);
                // Each side sees its own remark and group for the other; the asker's side also
                // carries the friend's email.
                Assert.Equal(new object[] { friend.UserID, friend.UserEmail, "Bob", groupID }, new object[] { info.UserID, info.EMail, info.Remark, info.FriendGroupID });
                info = SingleFriend(friend);
                Assert.Equal(new object[] { asker.UserID, "Alice", 0L }, new object[] { info.UserID, info.Remark, info.FriendGroupID });

                // Moving the friend to group 0 takes it out of the group before that group is
                // deleted.
                Assert.Equal(ErrorCode.Success, asker.MoveFriend(friend.UserID, 0));
                Assert.Equal(0L, SingleFriend(asker).FriendGroupID);
                Assert.Equal(ErrorCode.Success, asker.DeleteFriendGroup(groupID));

                // A delete from one side removes the friendship from both lists.
                Assert.Equal(ErrorCode.Success, friend.DeleteFriend(asker.UserID));
                Assert.Equal(ErrorCode.Success, asker.GetFriendList(out friends));
                Assert.Empty(friends);
                Assert.Equal(ErrorCode.Success, friend.GetFriendList(out friends));
                Assert.Empty(friends);
                asker.Logout();
                friend.Logout();
            }
        }

        [Fact]
        public void RejectedRequestCannotBeAccepted()
        {
            using (ClienManager asker = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager friend = SecondAccount.LogIn(fixture))
            {
                List<ClientFriendInfo> friends;
                Assert.Equal(ErrorCode.Success, AddFriend(asker, friend.UserID, 0, "Bob"));
                // 2 is the byte length of the reply "no".
                Assert.Equal(ErrorCode.Success, friend.RejectFriendRequest(asker.UserID, 2, SecondAccount.Encrypt(friend, "no")));
                // Once rejected, the request can no longer be accepted, and no friendship appears.
                Assert.Equal(ErrorCode.InvalidParameters, friend.AcceptFriendRequest(asker.UserID, 0, 5, SecondAccount.Encrypt(friend, "Alice")));
                Assert.Equal(ErrorCode.Success, asker.GetFriendList(out friends));
                Assert.Empty(friends);
                asker.Logout();
                friend.Logout();
            }
        }
    }
}
