/*
 * Checks the cloud disk through DirectoryManager: folder and file operations, the folder deletion
 * task, and uploads and downloads split over the user's data servers. Each test logs in a fresh
 * user with Storage.LogIn, so it starts with an empty root and one entry on each public store.
 * Local files go into a temp folder per instance, which Dispose removes. After each change the
 * tests reload lists from the server and look at the stored parts through Storage, so both the
 * file records and the bytes are checked.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using GPClient.Entity;
using GPProtocol;
using GPServer;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The cloud disk through DirectoryManager against the stand-in: folders, file infos, the
    /// folder deletion task, upload and download over the data servers.
    /// </summary>
    [Collection("server")]
    public class DiskTests : IDisposable
    {
        private readonly ServerFixture fixture;
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, and Dispose
        /// deletes it with all its files.
        /// </summary>
        private readonly string directory = Storage.TempDirectory();

        public DiskTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// An existing file of the same name is overwritten. The second big.bin upload writes the
        /// same bytes again this way.
        /// </summary>
        private string LocalFile(string name, byte[] data)
        {
            string path = Path.Combine(directory, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void FoldersAndFilesAreCreatedRenamedMovedAndDeleted()
        {
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                DirectoryManager root = manager.RootDirectory;
                ClientFolderInfo a, b;
                // The non-ASCII name is replaced by the rename that follows, so the reload later
                // sees "a2".
                Assert.Equal(ErrorCode.Success, root.CreateFolder("文件夹 a", root, out a));
                Assert.Equal(ErrorCode.Success, root.CreateFolder("b", a, out b));
                Assert.Equal(ErrorCode.Success, root.RenameFolder(a, "a2"));
                // Moving a folder into its own child, b inside a, is refused.
                Assert.Equal(ErrorCode.InvalidParameters, root.MoveFolder(a, b, "a3"));
                // b leaves a and is renamed in the same call, so root then holds a2 and b2.
                Assert.Equal(ErrorCode.Success, root.MoveFolder(b, root, "b2"));
                Assert.Equal(ErrorCode.Success, root.UpdateFolderList());
                Assert.Equal(new[] { "a2", "b2" }, root.FolderList.Select(f => f.Name));
                Assert.All(root.FolderList, f => Assert.InRange(f.CreationTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1)));

                ClientFileInfo file = Storage.Upload(manager, root, LocalFile("x.txt", Encoding.UTF8.GetBytes("some text")));
                ClientFolderInfo a2 = root.FolderList[0];
                Assert.Equal(ErrorCode.Success, root.RenameFile(file, "y.txt"));
                // The file is moved and renamed in one call and leaves root.
                Assert.Equal(ErrorCode.Success, root.MoveFile(file, a2, "z.txt"));
                Assert.Equal(ErrorCode.Success, root.UpdateFileList());
                Assert.Empty(root.FileList);
                Assert.Equal(ErrorCode.Success, a2.UpdateFileList());
                ClientFileInfo moved = a2.FileList.Single();
                // Length 9 is the UTF-8 byte count of "some text". The ID survives the move and
                // rename.
                Assert.Equal(new object[] { file.ID, "z.txt", 9L }, new object[] { moved.ID, moved.Name, moved.Length });
                Assert.InRange(moved.CreationTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                ClientFileInfo info;
                // A lookup by ID still finds the file after the move and sees its final name.
                Assert.Equal(ErrorCode.Success, root.GetFileInfo(file.ID, "WP", out info));
                Assert.Equal("z.txt", info.Name);

                Assert.Equal(ErrorCode.Success, root.DeleteFile(moved));
                Assert.Equal(ErrorCode.Success, a2.UpdateFileList());
                Assert.Empty(a2.FileList);
                // Deleting the file also removes its parts from every store.
                Assert.Empty(Storage.PartsOf(fixture, manager.UserID));
                manager.Logout();
            }
        }

        [Fact]
        public void DeletedFolderTakesItsSubfoldersFilesAndDataAlong()
        {
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                DirectoryManager root = manager.RootDirectory;
                ClientFolderInfo gone, sub;
                Assert.Equal(ErrorCode.Success, root.CreateFolder("gone", root, out gone));
                Assert.Equal(ErrorCode.Success, root.CreateFolder("sub", gone, out sub));
                ClientFileInfo file = Storage.Upload(manager, gone, LocalFile("1.txt", new byte[100]));
                Storage.Upload(manager, sub, LocalFile("2.txt", new byte[200]));

                // A data server that refuses the login fails the task, which revokes its
                // transaction.
                DataStore checking = fixture.Server.DataStores[1];
                // Changing the stored password makes store 1 refuse the user's saved entry.
                checking.Accounts[manager.UserEmail] = "changed";
                // A second session of the same user runs the task that fails. The stored password
                // is restored before the next attempt.
                using (ClienManager again = fixture.LogIn(manager.UserEmail, "password"))
                {
                    DeleteFolderTask failed = again.RootDirectory.CreateDeleteFolderTask(gone, null);
                    Assert.True(failed.Wait(20000));
                    Assert.Equal(TaskState.Failed, failed.TaskState);
                    checking.Accounts[manager.UserEmail] = Storage.DataPassword;
                    root = again.RootDirectory;
                }

                // With the password restored, the task removes the folder, its subfolder and both
                // files, and Progress ends at 100.
                DeleteFolderTask task = root.CreateDeleteFolderTask(gone, null);
                Assert.True(task.Wait(20000));
                Assert.Equal(TaskState.Completed, task.TaskState);
                Assert.Equal(100, task.Progress);
                Assert.Equal(ErrorCode.Success, root.UpdateFolderList());
                Assert.Empty(root.FolderList);
                ClientFileInfo info;
                // The file's own ID is no longer known to the server.
                Assert.Equal(ErrorCode.文件不存在, root.GetFileInfo(file.ID, "WP", out info));
                Assert.Empty(Storage.PartsOf(fixture, manager.UserID));
                manager.Logout();
            }
        }

        [Fact]
        public void UploadedFilesDownloadAsTheVeryBytesWhileEachDataServerHoldsAPart()
        {
            // The size is 3 * 1024 * 1024 + 12345 = 3158073 bytes. Seed 4 makes the content the
            // same in every run.
            byte[] data = new byte[3 * 1024 * 1024 + 12345];
            new Random(4).NextBytes(data);
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                DirectoryManager root = manager.RootDirectory;
                ClientFileInfo big = Storage.Upload(manager, root, LocalFile("big.bin", data));
                ClientFileInfo empty = Storage.Upload(manager, root, LocalFile("empty.txt", new byte[0]));
                // Uploading the same name again yields "big (1).bin" instead of replacing the
                // first file.
                Assert.Equal("big (1).bin", Storage.Upload(manager, root, LocalFile("big.bin", data)).Name);

                byte[][] parts = Storage.Parts(fixture, big);
                // There are two parts, one per store, each non-empty and shorter than the file,
                // and together they hold 3158073 bytes.
                Assert.Equal(2, parts.Length);
                Assert.All(parts, p => Assert.InRange(p.Length, 1, data.Length - 1));
                Assert.Equal(data.Length, parts.Sum(p => p.Length));
                // Every part of the empty file holds no bytes.
                Assert.All(Storage.Parts(fixture, empty), Assert.Empty);
                long sum, used;
                Assert.Equal(ErrorCode.Success, manager.GetUsedSpace(out sum, out used));
                // Used counts both copies of big.bin, 2 × 3158073 = 6316146 bytes, and nothing for
                // the empty file.
                Assert.Equal(2L * data.Length, used);

                Assert.Equal(ErrorCode.Success, root.UpdateFileList());
                // Root holds three files: both copies must download as data, and the empty one as
                // no bytes.
                foreach (ClientFileInfo file in root.FileList)
                {
                    string path = Path.Combine(directory, "downloaded " + file.Name);
                    DownloadTask task = root.CreateDownloadFileTask(file, path, null);
                    Assert.True(task.Wait(30000));
                    Assert.Equal(TaskState.Completed, task.TaskState);
                    Assert.Equal(file.Length == 0 ? new byte[0] : data, File.ReadAllBytes(path));
                }

                byte[] preview;
                using (Bitmap bitmap = new Bitmap(20, 10))
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    // A file has no preview until one is created, and the PNG bytes then come back
                    // unchanged.
                    Assert.Equal(ErrorCode.NonContent, manager.GetFilePreview(big.ID, "WP", out preview));
                    Assert.Equal(ErrorCode.Success, manager.CreateFilePreview(big.ID, "WP", stream.ToArray()));
                    Assert.Equal(ErrorCode.Success, manager.GetFilePreview(big.ID, "WP", out preview));
                    Assert.Equal(stream.ToArray(), preview);
                }
                manager.Logout();
                // A refusal carries no sizes.
                Assert.Equal(ErrorCode.NotLogged, manager.GetUsedSpace(out sum, out used));
            }
        }

        [Fact]
        public void CancelledUploadIsRevokedAndLeavesNothingBehind()
        {
            byte[] data = new byte[3 * 1024 * 1024];
            using (ClienManager manager = Storage.LogIn(fixture))
            {
                DirectoryManager root = manager.RootDirectory;
                UploadTask task = root.CreateUploadFileTask(LocalFile("cancelled.bin", data), root, manager.DataServerList, null);
                task.PropertyChanged += (sender, e) =>
                {
                    // The handler cancels on the first Progress change, so the upload stops before
                    // it finishes.
                    if (e.PropertyName == "Progress") task.Cancel();
                };
                Assert.True(task.Wait(30000));
                // NotEqual accepts any end state other than Completed.
                Assert.NotEqual(TaskState.Completed, task.TaskState);
                Assert.Equal(ErrorCode.Success, root.UpdateFileList());
                Assert.Empty(root.FileList);
                // Neither a file entry nor any part on any store remains.
                Assert.Empty(Storage.PartsOf(fixture, manager.UserID));
                manager.Logout();
            }
        }
    }
}
