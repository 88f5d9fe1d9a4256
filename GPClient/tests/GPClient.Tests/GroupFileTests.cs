/*
 * Runs group file uploads and downloads end to end on the shared test server, then checks the
 * client's answers against what each data store in fixture.Server actually holds. CreateGroup
 * registers the second store's account and creates the group on both stores. Every logged-in
 * manager then loads the group's data servers before moving a file. Upload and Download stage
 * files in this instance's own directory, and Parts and Files read back the stored pieces and the
 * group's listing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GPServer;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The group-file jobs through ClienManager against the stand-in: the shared account creates a
    /// group on the two public data servers, the second account joins it.
    /// </summary>
    [Collection("server")]
    public class GroupFileTests : IDisposable
    {
        /// <summary>
        /// Injected by xUnit for the "server" collection, so all classes in that collection share
        /// one server and run one after another; store accounts and parts persist between tests.
        /// </summary>
        private readonly ServerFixture fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory, which
        /// Dispose deletes recursively together with all uploaded and downloaded copies.
        /// </summary>
        private readonly string directory = Storage.TempDirectory();

        public GroupFileTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// A group on both public data servers; the second checks the group's account.
        /// </summary>
        private long CreateGroup(ClienManager owner, string name)
        {
            // The account is written into the second store before the group exists, so the
            // credentials sent with the second ClientServerInfo match what that store holds; the
            // first server is described by its type alone.
            DataStore checking = fixture.Server.DataStores[1];
            checking.Accounts["group"] = "group secret";
            return GroupTests.CreateGroup(owner, name,
                new ClientServerInfo { ServerType = new DataServerTypeInfo { TypeID = fixture.Server.DataStores[0].TypeID } },
                new ClientServerInfo { ServerType = new DataServerTypeInfo { TypeID = checking.TypeID }, Account = "group", Password = "group secret" });
        }

        private byte[][] Parts(long groupID)
        {
            // Collects matching parts from every store, so the array's length tells how many
            // pieces the group's files occupy; the GroupID filter skips parts left by other tests
            // on the shared server.
            return fixture.Server.DataStores.SelectMany(d => d.Parts.Values).Where(p => p.GroupID == groupID).Select(p => p.Data).ToArray();
        }

        private static ClientGroupFileInfo[] Files(ClienManager manager, long groupID)
        {
            ClientGroupFileInfo[] files;
            Assert.Equal(ErrorCode.Success, manager.GetGroupFileList(groupID, DateTime.MinValue, DateTime.Now, 0, 100, SelectType.ByCreationTime, true, out files));
            return files;
        }

        private ClientGroupFileInfo Upload(ClienManager manager, long groupID, string name, byte[] data)
        {
            string path = Path.Combine(directory, name);
            File.WriteAllBytes(path, data);
            GroupUploadTask task = manager.CreateGroupUploadFileTask(path, groupID, null);
            // Wait returns false after 30 seconds, failing the test instead of hanging; the
            // completed task's FileInfo carries the FileID the server assigned.
            Assert.True(task.Wait(30000));
            Assert.Equal(TaskState.Completed, task.TaskState);
            return task.FileInfo;
        }

        private GroupDownloadTask Download(ClienManager manager, ClientGroupFileInfo file, string name)
        {
            GroupDownloadTask task = manager.CreateGroupDownloadFileTask(file, Path.Combine(directory, name), null);
            // Only the wait is asserted, not the final state, so a caller can also inspect a
            // Failed task and its ErrorCode.
            Assert.True(task.Wait(30000));
            return task;
        }

        [Fact]
        public void MembersFileDownloadsAsTheVeryBytesWhileEachDataServerHoldsAPart()
        {
            // 3 × 1,048,576 + 12,345 = 3,158,073 bytes, a size that is not a whole number of
            // megabytes; seed 5 gives the same content on every run.
            byte[] data = new byte[3 * 1024 * 1024 + 12345];
            new Random(5).NextBytes(data);
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "shared files");
                ClientGroupFileInfo[] files;
                long count;
                Assert.Equal(ErrorCode.该用户不是该组成员, member.UpdateGroupDataServerList(groupID));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.GetGroupFileList(groupID, DateTime.MinValue, DateTime.Now, 0, 100, SelectType.ByCreationTime, true, out files));
                Assert.Equal(ErrorCode.该用户不是该组成员, member.GetGroupFileCount(groupID, DateTime.MinValue, DateTime.Now, out count));

                GroupTests.Join(owner, member, groupID);
                // Both managers load the group's data servers before any transfer; the delete test
                // shows a login that skipped this being refused.
                Assert.Equal(ErrorCode.Success, owner.UpdateGroupDataServerList(groupID));
                Assert.Equal(ErrorCode.Success, member.UpdateGroupDataServerList(groupID));
                Assert.Equal(new[] { "", "group" }, member.GetGroupDataServerList(groupID).Select(s => s.Account));
                ClientGroupFileInfo uploaded = Upload(member, groupID, "big.bin", data);

                byte[][] parts = Parts(groupID);
                Assert.Equal(2, parts.Length);
                // Each part holds at least one byte but less than the whole file, and the two
                // lengths add up to 3,158,073, so the file is split across both stores with
                // nothing missing.
                Assert.All(parts, p => Assert.InRange(p.Length, 1, data.Length - 1));
                Assert.Equal(data.Length, parts.Sum(p => p.Length));
                long sum, used;
                // The group's used space counts the whole upload, while the uploading member's own
                // used space stays 0: group files are not charged to the uploader.
                Assert.Equal(ErrorCode.Success, owner.GetGroupUsedSpace(groupID, out sum, out used));
                Assert.Equal(data.Length, used);
                Assert.Equal(ErrorCode.Success, member.GetUsedSpace(out sum, out used));
                Assert.Equal(0, used);

                Assert.Equal(ErrorCode.Success, owner.GetGroupFileCount(groupID, DateTime.MinValue, DateTime.Now, out count));
                Assert.Equal(1, count);
                ClientGroupFileInfo file = Files(owner, groupID).Single();
                // A boxed int never equals a boxed long, hence the cast of data.Length; the
                // listing names the member, not the owner who reads it, as UserID.
                Assert.Equal(new object[] { uploaded.FileID, member.UserID, groupID, "big.bin", (long)data.Length },
                    new object[] { file.FileID, file.UserID, file.GroupID, file.FileName, file.Length });
                Assert.Equal(TaskState.Completed, Download(owner, file, "downloaded.bin").TaskState);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(directory, "downloaded.bin")));

                byte[] preview = Encoding.UTF8.GetBytes("a preview"), encrypted, decrypted;
                ushort length;
                // NonContent before any preview exists; the member encrypts the text with the
                // group's AES key and stores its plain length, which the owner passes back to
                // DecryptGroupAesData.
                Assert.Equal(ErrorCode.NonContent, owner.GetGroupFilePreview(file.FileID, groupID, out length, out encrypted));
                Assert.Equal(ErrorCode.Success, member.EncryptGroupAesData(groupID, preview, out encrypted));
                Assert.Equal(ErrorCode.Success, member.CreateGroupFilePreview(file.FileID, groupID, (ushort)preview.Length, encrypted));
                Assert.Equal(ErrorCode.Success, owner.GetGroupFilePreview(file.FileID, groupID, out length, out encrypted));
                Assert.Equal(ErrorCode.Success, owner.DecryptGroupAesData(groupID, encrypted, length, out decrypted));
                Assert.Equal(preview, decrypted);

                ClientGroupFileInfo empty = Upload(member, groupID, "empty.bin", new byte[0]);
                Assert.Equal(TaskState.Completed, Download(owner, empty, "empty copy.bin").TaskState);
                Assert.Empty(File.ReadAllBytes(Path.Combine(directory, "empty copy.bin")));
            }
        }

        [Fact]
        public void DeletedFileLeavesNoDataAndOnlyTheUploaderOrAManagerDeletes()
        {
            using (ClienManager owner = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager member = SecondAccount.LogIn(fixture))
            {
                long groupID = CreateGroup(owner, "doomed files");
                GroupTests.Join(owner, member, groupID);
                Assert.Equal(ErrorCode.Success, owner.UpdateGroupDataServerList(groupID));
                Assert.Equal(ErrorCode.Success, member.UpdateGroupDataServerList(groupID));
                ClientGroupFileInfo file = Upload(owner, groupID, "small.txt", new byte[1000]);
                ClientGroupFileInfo known = Files(member, groupID).Single();
                // The member neither uploaded the file nor holds a manager rank, so the delete is
                // refused and both stored parts remain.
                Assert.Equal(ErrorCode.无编辑权限, member.DeleteGroupFile(known));
                Assert.Equal(2, Parts(groupID).Length);

                // An expelled member that still knows the parts is refused them by the data servers.
                Assert.Equal(ErrorCode.Success, owner.DeleteGroupMember(groupID, member.UserID));
                GroupDownloadTask task = Download(member, known, "refused.txt");
                Assert.Equal(TaskState.Failed, task.TaskState);
                Assert.Equal(ErrorCode.该用户不是该组成员, task.ErrorCode);

                // A new login has no data clients until it loads the group's data servers: the
                // delete fails and says so.
                using (ClienManager again = fixture.LogIn(fixture.Account, fixture.Password))
                {
                    Assert.Equal(ErrorCode.Unknown, again.DeleteGroupFile(file));
                    Assert.Equal(2, Parts(groupID).Length);
                    Assert.Equal(ErrorCode.Success, again.UpdateGroupDataServerList(groupID));
                    // Once the servers are loaded, the same FileInfo deletes the file: the listing
                    // empties, both stores drop their parts and the group's used space falls to 0.
                    Assert.Equal(ErrorCode.Success, again.DeleteGroupFile(file));
                    Assert.Empty(Files(again, groupID));
                    Assert.Empty(Parts(groupID));
                    long sum, used;
                    Assert.Equal(ErrorCode.Success, again.GetGroupUsedSpace(groupID, out sum, out used));
                    Assert.Equal(0, used);
                }
            }
        }
    }
}
