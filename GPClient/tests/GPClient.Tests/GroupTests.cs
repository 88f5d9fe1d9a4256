/*
 * Exercises the group lifecycle with two logged-in accounts: creation, profile edits, the group's
 * AES and RSA keys, applications that are allowed or refused, member ranks, expulsion, exit,
 * transfer and disbanding. The internal helpers CreateGroup, Join and Fetch are shared with the
 * file and message tests. What one account does is read back through the other, mostly through
 * system messages drained by Fetch and through the group list, where a missing entry means no
 * membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GPClient.Entity;
using GPClient.Message;
using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The group jobs through ClienManager against the server stand-in, with the shared account as
    /// the group's master and a second account that applies to join.
    /// </summary>
    [Collection("server")]
    public class GroupTests
    {
        /// <summary>
        /// Three sample bytes used as plaintext for the key round trips and as the group picture.
        /// </summary>
        private static readonly byte[] Data = { 1, 2, 3 };
        private readonly ServerFixture fixture;

        public GroupTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// With no servers passed, the group is created without data servers; AdministratorApproval
        /// means each application is settled by the master through AllowJoinGroup or
        /// RefusedJoinGroup.
        /// </summary>
        internal static long CreateGroup(ClienManager owner, string name, params ClientServerInfo[] servers)
        {
            ClientGroupInfo info = new ClientGroupInfo
            {
                GroupName = name,
                GroupDescription = "about " + name,
                VerQuestion = "why?",
                ActivationCode = "",
                GroupType = GroupType.Work,
                GroupVerType = GroupVerType.AdministratorApproval
            };
            long groupID;
            Assert.Equal(ErrorCode.Success, owner.CreateGroup(info, servers.ToList(), out groupID));
            return groupID;
        }

        internal static void Join(ClienManager owner, ClienManager member, long groupID)
        {
            // The application leaves a JoinGroup message for the master and the approval an
            // AllowJoin message for the member, so a later Fetch on the member returns that notice
            // as well.
            Assert.Equal(ErrorCode.Success, member.JoinGroup(groupID, "let me in"));
            Assert.Equal(ErrorCode.Success, owner.AllowJoinGroup(groupID, member.UserID));
        }

        /// <summary>
        /// The new system messages of the group, fetched once.
        /// </summary>
        internal static List<BaseGroupUserMessage> Fetch(ClienManager manager, long groupID)
        {
            BaseMessage[] messages;
            // Messages returned here are not returned again; Cast throws on anything that is not a
            // BaseGroupUserMessage, and the GroupID filter drops messages of other groups on the
            // shared server.
            Assert.Equal(ErrorCode.Success, manager.GetSystemMessage(DateTime.MinValue, DateTime.Now, 0, 100, SelectType.IncludeTime, false, out messages));
            return messages.Cast<BaseGroupUserMessage>().Where(m => m.GroupID == groupID).ToList();
        }

        private static ClientGroupInfo Listed(ClienManager manager, long groupID)
        {
            List<ClientGroupInfo> groups;
            Assert.Equal(ErrorCode.Success, manager.GetGroupList(out groups));
            // SingleOrDefault yields null when the account is not in the group, which the tests
            // use to check lost or missing membership.
            return groups.SingleOrDefault(g => g.GroupID == groupID);
        }

        private static ClientGroupMemberInfo[] Members(ClienManager manager, long groupID)
        {
            List<ClientGroupMemberInfo> members;
            Assert.Equal(ErrorCode.Success, manager.GetGroupMemberList(groupID, out members));
            return members.ToArray();
        }

        [Fact]
        public void CreatedGroupIsListedSetAndKeyed()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            {
                ClientServerInfo server = new ClientServerInfo { ServerType = new DataServerTypeInfo { TypeID = 7 }, Account = "account", Password = "secret" };
                long groupID = CreateGroup(owner, "team", server);
                ClientGroupInfo listed = Listed(owner, groupID);
                Assert.True(listed.Creator);
                Assert.Equal("team", listed.GroupName);
                Assert.Equal("why?", listed.VerQuestion);
                // So far the creator is the only member.
                Assert.Equal(1, listed.GroupMemberCount);

                ClientGroupInfo info = new ClientGroupInfo { GroupID = groupID, GroupName = "crew", GroupDescription = "new", GroupType = GroupType.Fun, GroupVerType = GroupVerType.SuccessWithQuestion, VerQuestion = "who?" };
                // SetGroupInfo replaces all these fields at once, and GetGroupInfo overwrites info
                // with the server's copy, so the comparison reads back what was stored.
                Assert.Equal(ErrorCode.Success, owner.SetGroupInfo(info));
                Assert.Equal(ErrorCode.Success, owner.GetGroupInfo(groupID, out info));
                Assert.Equal(new object[] { "crew", "new", GroupType.Fun, GroupVerType.SuccessWithQuestion, "who?", 1 },
                    new object[] { info.GroupName, info.GroupDescription, info.GroupType, info.GroupVerType, info.VerQuestion, info.GroupMemberCount });

                // The group's keys come from the server, encrypted with the creator's RSA key.
                byte[] encrypted, plain;
                Assert.Equal(ErrorCode.Success, owner.EncryptGroupAesData(groupID, Data, out encrypted));
                Assert.Equal(ErrorCode.Success, owner.DecryptGroupAesData(groupID, encrypted, Data.Length, out plain));
                Assert.Equal(Data, plain);
                Assert.Equal(ErrorCode.Success, owner.EncryptGroupRsaData(groupID, Data, out encrypted));
                // RSA output fills a whole modulus block, so three input bytes come back as 256;
                // the original length goes to DecryptGroupRsaData along with them.
                Assert.Equal(256, encrypted.Length);
                Assert.Equal(ErrorCode.Success, owner.DecryptGroupRsaData(groupID, encrypted, Data.Length, out plain));
                Assert.Equal(Data, plain);
            }
        }

        [Fact]
        public void OutsiderIsRefusedUntilAllowedThenReadsTheBulletin()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "club");
                // The bulletin is set before the member applies, so reading it after admission
                // shows the master's text.
                Assert.Equal(ErrorCode.Success, owner.ModifyGroupBulletin(groupID, "welcome"));

                ClientGroupInfo info;
                string bulletin;
                List<ClientGroupMemberInfo> members;
                byte[] data;
                long messageID, sum, used;
                uint time;
                // Public group information is open to anyone, but the bulletin, member list, keys,
                // messages, used space and renaming are all refused with the same error code until
                // admission.
                Assert.Equal(ErrorCode.Success, member.GetGroupInfo(groupID, out info));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.GetGroupBulletin(groupID, out bulletin));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.GetGroupMemberList(groupID, out members));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.EncryptGroupAesData(groupID, Data, out data));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.SendGroupMessage(groupID, 16, new byte[16], out messageID, out time));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.GetGroupUsedSpace(groupID, out sum, out used));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.ModifyGroupName(groupID, "mine"));
                Assert.Null(Listed(member, groupID));

                Assert.Equal(ErrorCode.Success, member.JoinGroup(groupID, "a friend"));
                JoinGroup request = (JoinGroup)Fetch(owner, groupID).Single();
                Assert.True(request.MessageType == SystemMessageType.JoinGroup);
                Assert.Equal(member.UserID, request.UserID);
                // The applicant's answer reaches the master encrypted for the group's RSA key, so
                // the master decrypts it with DecryptGroupRsaData and the answer's plain length.
                Assert.Equal(ErrorCode.Success, owner.DecryptGroupRsaData(groupID, request.EncryptedAnswer, request.EncryptedAnswerLength, out data));
                Assert.Equal("a friend", Encoding.UTF8.GetString(data));

                Assert.Equal(ErrorCode.Success, owner.AllowJoinGroup(groupID, member.UserID));
                // The approval reaches the applicant as AllowJoin, naming the master and the
                // group.
                AllowJoin allowed = (AllowJoin)Fetch(member, groupID).Single();
                Assert.Equal(owner.UserID, allowed.UserID);
                Assert.Equal("club", allowed.GroupName);
                Assert.Equal(ErrorCode.Success, member.GetGroupBulletin(groupID, out bulletin));
                Assert.Equal("welcome", bulletin);
                // The member list puts the master first and the new member second, and the ranks
                // follow the same order.
                Assert.Equal(new[] { owner.UserID, member.UserID }, Members(member, groupID).Select(m => m.UserID));
                Assert.Equal(new[] { GroupMemberType.GroupMaster, GroupMemberType.Member }, Members(member, groupID).Select(m => m.MemberType).ToArray());
                Assert.False(Listed(member, groupID).Creator);
            }
        }

        [Fact]
        public void RefusedApplicantReadsTheGroundsAndARejectedOneCannotApplyAgain()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "closed");
                Assert.Equal(ErrorCode.Success, member.JoinGroup(groupID, "please"));
                // The last argument is false here and true in the second refusal, after which a
                // new application is answered with 命令不受理.
                Assert.Equal(ErrorCode.Success, owner.RefusedJoinGroup(groupID, member.UserID, "not now", false));
                RefusedJoin refused = (RefusedJoin)Fetch(member, groupID).Single();
                // The grounds come encrypted for the applicant, who reads them with its own key
                // through DecryptRsaData rather than a group key method.
                Assert.Equal("not now", Encoding.UTF8.GetString(member.DecryptRsaData(refused.EncryptedGrounds, refused.EncryptedGroundsLength)));

                Assert.Equal(ErrorCode.Success, member.JoinGroup(groupID, "again"));
                Assert.Equal(ErrorCode.Success, owner.RefusedJoinGroup(groupID, member.UserID, "never", true));
                Assert.Equal(ErrorCode.命令不受理, member.JoinGroup(groupID, "once more"));
                // Neither application was accepted, so the master is still the only member.
                Assert.Single(Members(owner, groupID));
            }
        }

        [Fact]
        public void MembersAreRankedNamedExpelledAndLeave()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "staff");
                Join(owner, member, groupID);
                // A plain member may set its own nickname but not rename the group; even as
                // GroupManager it cannot expel the master.
                Assert.Equal(ErrorCode.无编辑权限, member.ModifyGroupName(groupID, "mine"));
                Assert.Equal(ErrorCode.Success, member.SetGroupMemberNikeName(groupID, "bee"));
                Assert.Equal(ErrorCode.Success, owner.SetGroupMemberType(groupID, member.UserID, GroupMemberType.GroupManager));
                ClientGroupMemberInfo info = Members(owner, groupID).Single(m => m.UserID == member.UserID);
                Assert.Equal("bee", info.GroupNikeName);
                Assert.Equal(GroupMemberType.GroupManager, info.MemberType);
                Assert.Equal(ErrorCode.无编辑权限, member.DeleteGroupMember(groupID, owner.UserID));

                Assert.Equal(ErrorCode.Success, owner.DeleteGroupMember(groupID, member.UserID));
                // Expulsion sends the member an ExpelledGroup message naming the master and
                // removes the group from its list.
                Assert.Equal(owner.UserID, Fetch(member, groupID).OfType<ExpelledGroup>().Single().UserID);
                Assert.Null(Listed(member, groupID));

                Join(owner, member, groupID);
                // The master's own exit is refused with 操作失败, while a member's exit succeeds and
                // reaches the master as an ExitGroup message.
                Assert.Equal(ErrorCode.操作失败, owner.ExitGroup(groupID));
                Assert.Equal(ErrorCode.Success, member.ExitGroup(groupID));
                ExitGroup exit = Fetch(owner, groupID).OfType<ExitGroup>().Single();
                Assert.Equal(member.UserID, exit.UserID);
                Assert.Single(Members(owner, groupID));
            }
        }

        [Fact]
        public void TransferredGroupIsDisbandedByItsNewMaster()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "handover");
                Join(owner, member, groupID);
                // The transfer moves the Creator flag to the new master, and the former master
                // loses the right to disband.
                Assert.Equal(ErrorCode.Success, owner.TransferGroup(groupID, member.UserID));
                Assert.True(Listed(member, groupID).Creator);
                Assert.False(Listed(owner, groupID).Creator);
                Assert.Equal(ErrorCode.无编辑权限, owner.DisbandGroup(groupID));

                Assert.Equal(ErrorCode.Success, member.DisbandGroup(groupID));
                Assert.Null(Listed(member, groupID));
                Assert.Null(Listed(owner, groupID));
                // Disbanding removes the group for both accounts and reaches the former master as
                // an ExpelledGroup message from the new master.
                Assert.Equal(member.UserID, Fetch(owner, groupID).OfType<ExpelledGroup>().Single().UserID);
            }
        }

        [Fact]
        public void ProfileChangesReadBack()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            {
                long groupID = CreateGroup(owner, "profile");
                string bulletin;
                Assert.Equal(ErrorCode.Success, owner.GetGroupBulletin(groupID, out bulletin));
                Assert.Equal("", bulletin);
                Assert.Equal(ErrorCode.Success, owner.ModifyGroupBulletin(groupID, "公告 one"));
                Assert.Equal(ErrorCode.Success, owner.GetGroupBulletin(groupID, out bulletin));
                Assert.Equal("公告 one", bulletin);

                Assert.Equal(ErrorCode.Success, owner.ModifyGroupDescription(groupID, "described"));
                // The verification type and its question are changed together; GetGroupInfo then
                // reads every change back.
                Assert.Equal(ErrorCode.Success, owner.ModifyGroupVerType(groupID, GroupVerType.DenyApplication, "none"));
                Assert.Equal(ErrorCode.Success, owner.ModifyGroupName(groupID, "renamed"));
                Assert.Equal(ErrorCode.Success, owner.ModifyGroupType(groupID, GroupType.Amuse));
                ClientGroupInfo info;
                Assert.Equal(ErrorCode.Success, owner.GetGroupInfo(groupID, out info));
                Assert.Equal(new object[] { "renamed", "described", GroupType.Amuse, GroupVerType.DenyApplication, "none" },
                    new object[] { info.GroupName, info.GroupDescription, info.GroupType, info.GroupVerType, info.VerQuestion });

                byte[] image;
                DateTime changed;
                // NonContent until a picture is set; afterwards the original-size picture equals
                // the three bytes and the change time lies within the last minute.
                Assert.Equal(ErrorCode.NonContent, owner.GetGroupPictureChangeTime(groupID, out changed));
                Assert.Equal(ErrorCode.Success, owner.SetGroupPicture(groupID, Data));
                Assert.Equal(ErrorCode.Success, owner.GetGroupPicture(groupID, PreviewType.PreviewOriginalSize, out image));
                Assert.Equal(Data, image);
                Assert.Equal(ErrorCode.Success, owner.GetGroupPictureChangeTime(groupID, out changed));
                Assert.InRange(changed, DateTime.Now.AddMinutes(-1), DateTime.Now);

                long sum, used;
                // With no files the group reports a positive total space and zero used.
                Assert.Equal(ErrorCode.Success, owner.GetGroupUsedSpace(groupID, out sum, out used));
                Assert.True(sum > 0);
                Assert.Equal(0, used);
            }
        }
    }
}
