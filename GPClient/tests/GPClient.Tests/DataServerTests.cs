/*
 * Drives ClienManager against the fixture's server to check server types and states, data-server
 * accounts and data migration. Storage is a helper that DiskTests also uses. Storage.LogIn gives
 * every test the same start: a fresh user with one data-server entry on each of the first two
 * stores. Because of that, DataServerList and store indices 0, 1 and 2 line up in every test.
 * Storage also pulls the UserClient out of a manager by reflection, to issue requests directly,
 * and reads parts straight from the stores to compare sent and stored bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GPServer;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// Users with accounts on the stand-in's data servers, and what those servers hold.
    /// </summary>
    internal static class Storage
    {
        /// <summary>
        /// LogIn stores this password in store 1's account table and gives it to
        /// CreateDataServerInfo, so the second entry of every logged-in user matches it. A test
        /// that changes the table must put this value back.
        /// </summary>
        public const string DataPassword = "data password";

        /// <summary>
        /// Registers and logs in a new account (in the stand-in's domain when asked), loads the
        /// server types and the data-server list, and adds an account on each public data server:
        /// the first type is free, the second checks its accounts.
        /// </summary>
        public static ClienManager LogIn(ServerFixture fixture, bool inDomain = false)
        {
            // An empty activation code registers the user outside any domain. The fixture's
            // ActivationCode puts the user in the server's domain, which the private store 2
            // needs.
            string email = fixture.Register("password", inDomain ? fixture.Server.ActivationCode : "");
            ClienManager manager = fixture.LogIn(email, "password");
            Assert.Equal(ErrorCode.Success, manager.UpdateServerTypeList());
            Assert.Equal(ErrorCode.Success, manager.UpdateDataServerList());
            // The email is the table key, so each fresh user gets its own entry. It is written
            // before the second CreateDataServerInfo so the credentials given there match what the
            // store holds.
            DataStore checking = fixture.Server.DataStores[1];
            checking.Accounts[email] = DataPassword;
            long serverID;
            // Store 0 gets an empty account and password. DataServerTests asserts that
            // DataServerList follows the order of these two calls, and other tests index it as 0
            // and 1.
            Assert.Equal(ErrorCode.Success, manager.CreateDataServerInfo(fixture.Server.DataStores[0].TypeID, "", "", out serverID));
            Assert.Equal(ErrorCode.Success, manager.CreateDataServerInfo(checking.TypeID, email, DataPassword, out serverID));
            return manager;
        }

        public static UserClient Client(ClienManager manager)
        {
            // GetField returns null if the private m_Client field is renamed, and the chained
            // GetValue then throws a NullReferenceException.
            return (UserClient)typeof(ClienManager).GetField("m_Client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        /// <summary>
        /// The parts of a file as the data servers hold them, in the order of its server list.
        /// </summary>
        public static byte[][] Parts(ServerFixture fixture, ClientFileInfo file)
        {
            // Each ServerInfoList entry is matched to its store by type ID, and its Handle keys
            // the part inside that store. Single throws if two stores share a type ID, and the
            // indexer throws if the handle is gone.
            return file.ServerInfoList.Select(s => fixture.Server.DataStores.Single(d => d.TypeID == s.ServerType.TypeID).Parts[s.Handle].Data).ToArray();
        }

        /// <summary>
        /// Every part any data server holds for the user.
        /// </summary>
        public static List<DataPart> PartsOf(ServerFixture fixture, long userID)
        {
            // Filtering by the owning user keeps parts left by other tests' users on the shared
            // server out of the count. An empty list means all of this user's data was removed.
            return fixture.Server.DataStores.SelectMany(d => d.Parts.Values).Where(p => p.User.ID == userID).ToList();
        }

        public static ClientFileInfo Upload(ClienManager manager, ClientFolderInfo folder, string path)
        {
            // The task gets every data server of the user; the big-file test shows that one part
            // lands on each.
            UploadTask task = manager.RootDirectory.CreateUploadFileTask(path, folder, manager.DataServerList, null);
            // Wait returns false after 30 seconds, so a stuck upload fails the test instead of
            // hanging. The state is checked separately because a failed task also ends the wait.
            Assert.True(task.Wait(30000));
            Assert.Equal(TaskState.Completed, task.TaskState);
            return task.FileInfo;
        }

        public static string TempDirectory()
        {
            // The GUID in N form keeps repeated runs from sharing a folder. Callers delete the
            // folder recursively when done.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gpclient-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }

    /// <summary>
    /// Server types, their states and the data-server accounts through ClienManager against the
    /// stand-in.
    /// </summary>
    [Collection("server")]
    public class DataServerTests
    {
        private readonly ServerFixture fixture;

        /// <summary>
        /// xUnit passes in the one ServerFixture of the "server" collection. All tests in that
        /// collection share its server and stores and do not run in parallel.
        /// </summary>
        public DataServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ServerTypesAndStatesComeFromEachDataServer()
        {
            // Store order is server type order: indices 0 and 1 are public, and 2 is private to
            // the domain.
            IList<DataStore> stores = fixture.Server.DataStores;
            using (ClienManager manager = Storage.LogIn(fixture, true))
            {
                Assert.NotEqual(0, manager.DomainID);
                Assert.Equal(stores.Select(s => s.TypeID), manager.ServerTypeList.Select(t => t.TypeID));
                Assert.Equal(2, manager.PublicServerTypeList.Length);
                Assert.Equal(stores[2].TypeID, manager.PrivateServerTypeList.Single().TypeID);

                Assert.Equal(ErrorCode.Success, manager.UpdatePublicServerStateList());
                Assert.Equal(ErrorCode.Success, manager.UpdatePrivateServerStateList());
                DataServerStateInfo[] states = manager.PublicServerStateList.Concat(manager.PrivateServerStateList).ToArray();
                // States come back public first, then private, so each state pairs with the store
                // of the same index by port. The cast to int lets the two sequences compare.
                Assert.Equal(stores.Select(s => s.Listener.Port), states.Select(s => (int)s.ServerType.AddressList[0].Port));
                Assert.All(states, s => Assert.Equal(DataServerState.Normal, s.State));
                Assert.All(states, s => Assert.InRange(s.Delay, 0, 3000));

                DataServerTypeInfo type;
                Assert.Equal(ErrorCode.Success, manager.GetPrivateServerTypeInfo(stores[2].TypeID, out type));
                // Three fields are compared in one assertion by packing each set into an object
                // array.
                Assert.Equal(new object[] { "127.0.0.1", false, true }, new object[] { type.AddressList[0].HostAddress, type.IsPublic, type.IsFreeVerification });
                Image picture;
                DateTime time;
                Assert.Equal(ErrorCode.Success, manager.GetServerPicture(stores[1].TypeID, out picture));
                // The using block disposes the picture once its width has been read.
                using (picture) Assert.Equal(48, picture.Width);
                Assert.Equal(ErrorCode.Success, manager.GetServerPictureChangeTime(stores[1].TypeID, out time));
                // The window accepts a picture change time from up to an hour before the run.
                Assert.InRange(time, DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1));

                DomainInfo[] domains;
                // The domain search goes through UserClient. Single requires that the search text
                // "domain" finds exactly the user's domain.
                Assert.Equal(ErrorCode.Success, Storage.Client(manager).GetDomainList("domain", out domains));
                Assert.Equal(manager.DomainID, domains.Single().ID);
                ClientDomainSpaceInfo[] spaces;
                Assert.Equal(ErrorCode.Success, manager.GetDomainDataServerSpace(out spaces));
                // The domain's space on the private type equals store 2's capacity, with nothing
                // used yet.
                Assert.Equal(new object[] { stores[2].TypeID, stores[2].Capacity, 0L }, new object[] { spaces.Single().ServerType.TypeID, spaces[0].Total, spaces[0].Used });
                long sum, used;
                Assert.Equal(ErrorCode.Success, manager.GetUsedSpace(out sum, out used));
                // Sum is the capacity of stores 0 and 1, where LogIn made the user's entries. Used
                // is zero before any upload.
                Assert.Equal(new[] { stores[0].Capacity + stores[1].Capacity, 0 }, new[] { sum, used });
                manager.Logout();
            }
            // The fixture's own account gets no private type here, and creating an entry on store
            // 2 is refused with InvalidParameters.
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                Assert.Equal(ErrorCode.Success, manager.UpdateServerTypeList());
                Assert.Empty(manager.PrivateServerTypeList);
                long serverID;
                Assert.Equal(ErrorCode.InvalidParameters, manager.CreateDataServerInfo(stores[2].TypeID, "", "", out serverID));
                manager.Logout();
            }
        }

        [Fact]
        public void DataServerAccountsAreKeptAndCheckedByTheirDataServer()
        {
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                // Reloading makes the list reflect the server's copy of the entries.
                Assert.Equal(ErrorCode.Success, manager.UpdateDataServerList());
                ClientServerInfo[] servers = manager.DataServerList;
                Assert.Equal(fixture.Server.DataStores.Take(2).Select(s => s.TypeID), servers.Select(s => s.ServerType.TypeID));
                // Accounts come first, then passwords: store 0 has empty ones, and store 1 has the
                // email and DataPassword.
                Assert.Equal(new[] { "", manager.UserEmail, "", Storage.DataPassword }, servers.Select(s => s.Account).Concat(servers.Select(s => s.Password)));
                Assert.All(servers, s => Assert.InRange(s.CreationTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1)));

                // UpdateDataClient logs in to the store with the entry's credentials. With both
                // the account and the password wrong, the account error is the one returned.
                Assert.Equal(ErrorCode.Success, manager.UpdateDataClient(servers[1]));
                servers[1].Password = "wrong";
                Assert.Equal(ErrorCode.LOGIN_PWD_ERROR, manager.UpdateDataClient(servers[1]));
                servers[1].Account = "nobody";
                Assert.Equal(ErrorCode.USERNAME_ERROR, manager.UpdateDataClient(servers[1]));

                UserClient client = Storage.Client(manager);
                // The plain length is sent beside the AES-encrypted bytes, because the ciphertext
                // can be longer than the data it holds.
                byte[] data = { 0, 3, (byte)'n', (byte)'e', (byte)'w' };
                Assert.Equal(ErrorCode.Success, client.ModifyDataServerInfo(servers[0].ServerID, data.Length, manager.EncryptAesData(data)));
                EncryptedServerInfo[] infos;
                Assert.Equal(ErrorCode.Success, client.GetDataServerInfoList(out infos));
                // The raw encrypted list keeps the same server IDs, in the same order, as the
                // decoded list.
                Assert.Equal(servers.Select(s => s.ServerID), infos.Select(s => s.ServerID));
                Assert.Equal(ErrorCode.Success, manager.UpdateDataServerList());
                // The change shows only after reloading, which decrypts the new bytes into the
                // first entry.
                Assert.Equal("new", manager.DataServerList[0].Password);
                manager.Logout();
            }
        }

        [Fact]
        public void MigrationCopiesTheDataToTheTargetAndIsRevoked()
        {
            string directory = Storage.TempDirectory();
            DataStore target = fixture.Server.DataStores[2];
            // The user is placed in the domain so that the private store 2 can be the migration
            // target.
            using (ClienManager manager = Storage.LogIn(fixture, true))
            {
                File.WriteAllBytes(Path.Combine(directory, "a.txt"), Encoding.UTF8.GetBytes("data to migrate"));
                ClientFileInfo file = Storage.Upload(manager, manager.RootDirectory, Path.Combine(directory, "a.txt"));
                long targetID;
                // The target entry is on store 2. The source is the first data-server entry, which
                // is on store 0.
                Assert.Equal(ErrorCode.Success, manager.CreateDataServerInfo(target.TypeID, "", "", out targetID));
                ClientServerInfo original = manager.DataServerList[0];
                UserClient client = Storage.Client(manager);

                // Before any migration is set up, the progress request answers NonContent.
                Assert.Equal(ErrorCode.NonContent, client.GetMigrationProgress());
                // Setup takes two calls, the source and target pair and then the migration itself.
                // Progress stays at ErrorCode.数据未下载完成 until MigrateData runs, then returns
                // Success.
                Assert.Equal(ErrorCode.Success, client.CreateDataMigrationInfo(original.ServerID, targetID));
                Assert.Equal(ErrorCode.Success, client.CreateDataMigration());
                Assert.Equal(ErrorCode.数据未下载完成, client.GetMigrationProgress());
                Assert.Equal(ErrorCode.Success, client.MigrateData());
                Assert.Equal(ErrorCode.Success, client.GetMigrationProgress());
                Assert.Equal(ErrorCode.Success, manager.UpdateDataServerList());
                // The source entry now points at the target through NewServerID.
                Assert.Equal(targetID, manager.DataServerList[0].NewServerID);
                // The target holds a byte-for-byte copy of the source part, found by the target
                // entry's ID.
                Assert.Equal(Storage.Parts(fixture, file)[0], target.Parts.Values.Single(p => p.ServerID == targetID).Data);

                // Revoking removes the copied part from the target and resets NewServerID to 0.
                Assert.Equal(ErrorCode.Success, client.RevokeMigration());
                Assert.DoesNotContain(target.Parts.Values, p => p.ServerID == targetID);
                Assert.Equal(ErrorCode.Success, manager.UpdateDataServerList());
                Assert.Equal(0, manager.DataServerList[0].NewServerID);
                manager.Logout();
            }
            Directory.Delete(directory, true);
        }
    }
}
