using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GPProtocol;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The local sync folder through SyncDirectoryManager against the stand-in.
    /// </summary>
    [Collection("server")]
    public class SyncTests
    {
        private readonly ServerFixture fixture;
        /// <summary>
        /// Shared by the event handlers and WaitFor, so every access holds its lock.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public SyncTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private void Raised(string e)
        {
            lock (events) events.Add(e);
        }

        private void WaitFor(string e)
        {
            // Polls for up to ten seconds; on timeout the assertion message lists every event
            // seen, which shows what the sync did instead.
            bool raised = SpinWait.SpinUntil(() =>
            {
                lock (events) return events.Contains(e);
            }, 10000);
            lock (events) Assert.True(raised, "no \"" + e + "\" in: " + string.Join("; ", events));
        }

        [Fact]
        public void SyncFolderIsReconciledAndWatched()
        {
            string directory = Storage.TempDirectory();
            string local = Path.Combine(directory, "local");
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            File.WriteAllText(Path.Combine(local, "only local.txt"), "local");
            // Written outside the sync folder and uploaded before SyncPath is set, so it starts
            // out existing only on the server.
            File.WriteAllText(Path.Combine(directory, "only remote.txt"), "remote");
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                SyncDirectoryManager sync = manager.SyncDirectory;
                Storage.Upload(manager, sync, Path.Combine(directory, "only remote.txt"));
                sync.SyncUpload += (file, folder) => Raised("upload " + Path.GetFileName(file) + " to " + folder.ID);
                sync.SyncDownload += (file, path) => Raised("download " + file.Name + " to " + path);
                sync.SyncRename += (path, newPath, item) => Raised("rename " + Path.GetFileName(path) + " to " + Path.GetFileName(newPath) + ", remote " + (item == null ? "none" : item.Name));
                sync.SyncDelete += (path, item) => Raised("delete " + Path.GetFileName(path));

                // Setting the path starts reconciliation: the local-only file goes up to folder -2
                // and the remote-only file comes down into the folder.
                sync.SyncPath = local;
                WaitFor("upload only local.txt to -2");
                WaitFor("download only remote.txt to " + Path.Combine(local, "only remote.txt"));
                Assert.Equal(ErrorCode.Success, sync.UpdateFolderList());
                Assert.Equal("sub", sync.FolderList.Single().Name);

                // Rewriting the downloaded file is caught by the watcher and uploaded again.
                File.WriteAllText(Path.Combine(local, "only remote.txt"), "remote");
                WaitFor("upload only remote.txt to -2");
                File.Move(Path.Combine(local, "only remote.txt"), Path.Combine(local, "renamed.txt"));
                // Mono's watcher reports a rename as a creation and a deletion: raise the Renamed
                // event that Windows raises for it.
                object watcher = typeof(SyncDirectoryManager).GetField("m_Watcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
                typeof(FileSystemWatcher).GetMethod("OnRenamed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, new object[] { new RenamedEventArgs(WatcherChangeTypes.Renamed, local, "renamed.txt", "only remote.txt") });
                // The remote item passed with the rename still has the old name.
                WaitFor("rename only remote.txt to renamed.txt, remote only remote.txt");
                File.Delete(Path.Combine(local, "renamed.txt"));
                WaitFor("delete renamed.txt");

                sync.SyncPath = Path.Combine(directory, "missing");
                manager.Logout();
            }
            Directory.Delete(directory, true);
        }
    }
}
