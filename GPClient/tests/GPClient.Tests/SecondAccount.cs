using System.Text;

namespace GPClient.Tests
{
    /// <summary>
    /// A second account beside the fixture's shared one (same password), registered once for the
    /// jobs between two users; tests that use it leave it as they found it.
    /// </summary>
    internal static class SecondAccount
    {
        private static readonly object Sync = new object();
        private static string s_Email;

        public static string Email(ServerFixture fixture)
        {
            lock (Sync) return s_Email ?? (s_Email = fixture.Register(fixture.Password));
        }

        public static ClienManager LogIn(ServerFixture fixture)
        {
            return fixture.LogIn(Email(fixture), fixture.Password);
        }

        /// <summary>
        /// The text encrypted with the manager's data key, as the two-user commands take it.
        /// </summary>
        public static byte[] Encrypt(ClienManager manager, string text)
        {
            return manager.EncryptAesData(Encoding.UTF8.GetBytes(text));
        }
    }
}
