/*
 * Checks file transfer between the fixture's account as sender and a second user as receiver:
 * offer, accept or reject, data transfer, and cancel from either side. Every transfer starts with
 * SendFile, which offers the file and yields the ID both sides use afterwards. The receiver
 * accepts with ReceiveFile before any data moves. Data goes as a byte array or a stream, and the
 * receiver either collects it as an array afterwards or waits on a stream before the sender
 * starts.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// File transfer between two users through ClienManager against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class FileTransferTests
    {
        private readonly ServerFixture fixture;

        public FileTransferTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Offers a file from sender to receiver and returns its ID.
        /// </summary>
        private static long SendFile(ClienManager sender, ClienManager receiver)
        {
            long fileID;
            // The zeros for the message type and the following argument are passed as they stand.
            // 8 is the byte length of the name "file.txt", which is sent encrypted.
            Assert.Equal(ErrorCode.Success, sender.SendFile(receiver.UserID, (MessageType)0, 0, 8, SecondAccount.Encrypt(sender, "file.txt"), out fileID));
            return fileID;
        }

        [Fact]
        public void AcceptedFileArrivesAsSent()
        {
            byte[] data = { 1, 2, 3, 4, 5 };
            using (ClienManager sender = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager receiver = SecondAccount.LogIn(fixture))
            {
                byte[] received;
                long fileID = SendFile(sender, receiver);
                // The offer must be accepted before SendFileData is answered with Success.
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFile(sender.UserID, fileID));
                Assert.Equal(ErrorCode.Success, sender.SendFileData(receiver.UserID, fileID, data.Length, data));
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFileData(sender.UserID, fileID, out received));
                Assert.Equal(data, received);
                // A second read of the same ID fails, so the data can be collected only once.
                Assert.Equal(ErrorCode.文件不存在, receiver.ReceiveFileData(sender.UserID, fileID, out received));

                fileID = SendFile(sender, receiver);
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFile(sender.UserID, fileID));
                // Empty data is a valid transfer and arrives as an empty array.
                Assert.Equal(ErrorCode.Success, sender.SendFileData(receiver.UserID, fileID, 0, new byte[0]));
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFileData(sender.UserID, fileID, out received));
                Assert.Empty(received);
                sender.Logout();
                receiver.Logout();
            }
        }

        [Fact]
        public void StreamedFileReachesTheWaitingReceiver()
        {
            // 3 * 1024 * 1024 + 7 bytes with seed 6 gives large, repeatable stream content.
            byte[] data = new byte[3 * 1024 * 1024 + 7];
            new Random(6).NextBytes(data);
            using (ClienManager sender = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager receiver = SecondAccount.LogIn(fixture))
            {
                MemoryStream output = new MemoryStream();
                long fileID = SendFile(sender, receiver);
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFile(sender.UserID, fileID));
                // The stream overload waits until data arrives, so it runs on a pool thread while
                // the sender proceeds.
                Task<ErrorCode> receiving = Task.Run(() => receiver.ReceiveFileData(sender.UserID, fileID, output));
                // the receiver asks first and waits for the data
                Thread.Sleep(300);
                Assert.Equal(ErrorCode.Success, sender.SendFileData(receiver.UserID, fileID, data.Length, new MemoryStream(data)));
                // The 20-second limit fails the test instead of blocking if the data never reaches
                // the receiver.
                Assert.True(receiving.Wait(20000));
                Assert.Equal(ErrorCode.Success, receiving.Result);
                Assert.Equal(data, output.ToArray());
                sender.Logout();
                receiver.Logout();
            }
        }

        [Fact]
        public void RejectedFileIsNotSent()
        {
            using (ClienManager sender = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager receiver = SecondAccount.LogIn(fixture))
            {
                long fileID = SendFile(sender, receiver);
                // After a rejection, both a late accept and the sender's data get the cancelled
                // code.
                Assert.Equal(ErrorCode.Success, receiver.RejectFile(sender.UserID, fileID));
                Assert.Equal(ErrorCode.文件任务被取消, receiver.ReceiveFile(sender.UserID, fileID));
                Assert.Equal(ErrorCode.文件任务被取消, sender.SendFileData(receiver.UserID, fileID, 1, new byte[1]));
                sender.Logout();
                receiver.Logout();
            }
        }

        [Fact]
        public void CancelledTransferEndsForBoth()
        {
            using (ClienManager sender = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager receiver = SecondAccount.LogIn(fixture))
            {
                byte[] received;
                long fileID = SendFile(sender, receiver);
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFile(sender.UserID, fileID));
                // A cancel by the sender ends the receiver's read with the cancelled code.
                Assert.Equal(ErrorCode.Success, sender.CancelSendFile(receiver.UserID, fileID));
                Assert.Equal(ErrorCode.文件任务被取消, receiver.ReceiveFileData(sender.UserID, fileID, out received));

                fileID = SendFile(sender, receiver);
                Assert.Equal(ErrorCode.Success, receiver.ReceiveFile(sender.UserID, fileID));
                // A cancel by the receiver likewise makes the sender's data be refused.
                Assert.Equal(ErrorCode.Success, receiver.CancelReceiveFile(sender.UserID, fileID));
                Assert.Equal(ErrorCode.文件任务被取消, sender.SendFileData(receiver.UserID, fileID, 1, new byte[1]));
                sender.Logout();
                receiver.Logout();
            }
        }
    }
}
