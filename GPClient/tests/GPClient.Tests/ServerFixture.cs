using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Threading;
using GPProtocol;
using GPServer;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The server stand-in on free loopback ports, shared by the tests of the "server" collection,
    /// with one registered account that tests which leave it as they found it may reuse.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly List<string> m_Log = new List<string>();
        private int m_Accounts;

        public ServerFixture()
        {
            Server = new Server();
            Server.Logged += line => { lock (m_Log) m_Log.Add(line); };
            Server.Start();
            Password = "shared password";
            Account = Register(Password);
        }

        public Server Server { get; private set; }

        public string Account { get; private set; }

        public string Password { get; private set; }

        public void Dispose()
        {
            Server.Stop();
        }

        public ClienManager Connect()
        {
            return new ClienManager("127.0.0.1", (ushort)Server.UserPort);
        }

        /// <summary>
        /// The rest of the last log line that starts with prefix, or null.
        /// </summary>
        public string LastLog(string prefix)
        {
            lock (m_Log)
            {
                string line = m_Log.FindLast(l => l.StartsWith(prefix));
                return line == null ? null : line.Substring(prefix.Length);
            }
        }

        public string MailCode(string email)
        {
            return LastLog("mail to " + email + ": e-mail code ");
        }

        public string Captcha(string email)
        {
            return LastLog("captcha for " + email + ": ");
        }

        public static SecureString Secure(string text)
        {
            SecureString secure = new SecureString();
            foreach (char c in text) secure.AppendChar(c);
            return secure;
        }

        /// <summary>
        /// Registers a new account through ClienManager with the e-mail code the stand-in mailed,
        /// in the stand-in's domain when given its activation code.
        /// </summary>
        public string Register(string password, string activationCode = "")
        {
            string email = "user" + Interlocked.Increment(ref m_Accounts) + "@example.com";
            using (ClienManager manager = Connect())
            {
                byte[] image;
                long userID;
                Assert.Equal(ErrorCode.Success, manager.CreateRegisterSession(email, out image));
                Assert.Equal(ErrorCode.Success, manager.Register(MailCode(email), Secure(password), "my hint", "", activationCode, out userID));
                Assert.NotEqual(0, userID);
            }
            return email;
        }

        /// <summary>
        /// Logs in with force, answering the captcha when the stand-in asks for one.
        /// </summary>
        public ClienManager LogIn(string email, string password)
        {
            ClienManager manager = Connect();
            byte[] image;
            Assert.Equal(ErrorCode.Success, manager.CreateLoginSession(email, out image));
            Assert.Equal(ErrorCode.Success, manager.Login(Secure(password), image == null ? "" : Captcha(email), "", true));
            return manager;
        }

        /// <summary>
        /// Fires the client's keep-alive timer now instead of after two minutes and returns the
        /// heartbeat's result.
        /// </summary>
        public static ErrorCode HeartBeat(ClienManager manager)
        {
            ErrorCode result = ErrorCode.Unknown;
            ManualResetEvent done = new ManualResetEvent(false);
            CommandResultSubscription handler = (sender, cmd, code) =>
            {
                if (cmd != CommandCode.HeartBeat) return;
                result = code;
                done.Set();
            };
            manager.CommandResultEvent += handler;
            object client = typeof(ClienManager).GetField("m_Client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            Timer timer = (Timer)typeof(ClientBase).GetProperty("KeepAliveTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            timer.Change(0, Timeout.Infinite);
            Assert.True(done.WaitOne(10000));
            manager.CommandResultEvent -= handler;
            return result;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
