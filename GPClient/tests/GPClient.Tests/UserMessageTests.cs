using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// Messages between users and the client's state report through ClienManager against the
    /// server stand-in.
    /// </summary>
    [Collection("server")]
    public class UserMessageTests
    {
        private readonly ServerFixture fixture;

        public UserMessageTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MessageGoesOnlyToAnExistingUser()
        {
            using (ClienManager sender = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager receiver = SecondAccount.LogIn(fixture))
            {
                byte[] message = SecondAccount.Encrypt(sender, "hello");
                Assert.Equal(ErrorCode.Success, sender.SendUserMessage(receiver.UserID, (MessageType)0, 0, 5, message));
                // The same message to ID -1 is rejected with USER_ID_NOT_FIND; the 5 passed with
                // it matches the five UTF-8 bytes of "hello".
                Assert.Equal(ErrorCode.USER_ID_NOT_FIND, sender.SendUserMessage(-1, (MessageType)0, 0, 5, message));
                sender.Logout();
                receiver.Logout();
            }
        }

        [Fact]
        public void ClientStateIsReported()
        {
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                Assert.Equal(ErrorCode.Success, manager.ClientStateNotification((ClientActiveState)2));
                // LastLog returns what follows the prefix, so state 2 reads back as "2".
                Assert.Equal("2", fixture.LastLog(fixture.Account + " is in state "));
                manager.Logout();
            }
        }
    }
}
