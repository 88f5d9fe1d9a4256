/*
 * Runs ClienManager's account requests end to end against the server shared by the "server"
 * collection. The tests cover registration, password and forced login, captchas, revoked
 * registration, hints, password change, user info, head portraits, e-mail rebinding, bug reports,
 * certificates and QR-code login. Each test gets its sessions from the fixture's LogIn or Connect
 * and logs out before disposing them. Several tests encrypt a sample with the AES data key in one
 * login and decrypt it in a later one, and also check the RSA pair. This proves the same keys come
 * back after a password change, a certificate import or a QR scan.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using GPClient.Entity;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;
using Xunit;

namespace GPClient.Tests
{
    /// <summary>
    /// The account jobs through ClienManager against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class AccountTests
    {
        /// <summary>
        /// Three sample bytes. Every decrypt call passes Data.Length so the result can be compared
        /// with the original.
        /// </summary>
        private static readonly byte[] Data = { 1, 2, 3 };
        private readonly ServerFixture fixture;

        public AccountTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The private key only imports when the data key came out right, so a working RSA codec
        /// proves both keys.
        /// </summary>
        private static void AssertRsaKey(ClienManager manager)
        {
            byte[] encrypted = manager.EncryptRsaData(Data);
            // RSA ciphertext is as long as the key's modulus, so 256 bytes means a 2048-bit key
            // whatever the input length.
            Assert.Equal(256, encrypted.Length);
            Assert.Equal(Data, manager.DecryptRsaData(encrypted, Data.Length));
        }

        /// <summary>
        /// Data encrypted with the shared account's data key in a password login.
        /// </summary>
        private byte[] EncryptWithDataKey(string email, string password)
        {
            using (ClienManager manager = fixture.LogIn(email, password))
            {
                // The ciphertext outlives this session, so a later login can show that it still
                // decrypts with the key that login recovers.
                byte[] sample = manager.EncryptAesData(Data);
                manager.Logout();
                return sample;
            }
        }

        [Fact]
        public void RegisteredAccountLogsInAndOut()
        {
            string email = fixture.Register("new password");
            using (ClienManager manager = fixture.LogIn(email, "new password"))
            {
                Assert.True(manager.IsLogged);
                Assert.Equal(email, manager.UserEmail);
                Assert.NotEqual(0, manager.UserID);
                // A freshly registered account has no certificate password yet.
                Assert.False(manager.SetCertPassword);
                AssertRsaKey(manager);
                Assert.Equal(ErrorCode.Success, manager.RootDirectory.UpdateFolderList());
                // After a successful update the list is loaded, so it is empty rather than null.
                Assert.Empty(manager.RootDirectory.FolderList);
                Assert.Equal(ErrorCode.Success, ServerFixture.HeartBeat(manager));

                manager.Logout();
                ClientUserInfo info;
                Assert.False(manager.IsLogged);
                // After Logout, requests on the same manager return NotLogged.
                Assert.Equal(ErrorCode.NotLogged, manager.GetUserInfo(out info));
            }
        }

        [Fact]
        public void ForcedLoginPutsTheFirstSessionOffline()
        {
            using (ClienManager first = fixture.LogIn(fixture.Account, fixture.Password))
            using (ClienManager second = fixture.Connect())
            {
                byte[] image;
                ClientUserInfo info;
                Assert.Equal(ErrorCode.Success, second.CreateLoginSession(fixture.Account, out image));
                // The last Login argument decides whether an existing session may be pushed out:
                // false is refused with 用户已经登录, while true succeeds.
                Assert.Equal(ErrorCode.用户已经登录, second.Login(ServerFixture.Secure(fixture.Password), "", "", false));
                Assert.Equal(ErrorCode.Success, second.Login(ServerFixture.Secure(fixture.Password), "", "", true));

                // The first session learns it was evicted on its next request or heartbeat.
                // IsLogged is polled for up to 5000 ms rather than checked once.
                Assert.Equal(ErrorCode.登录设备被强迫下线, first.GetUserInfo(out info));
                Assert.Equal(ErrorCode.登录设备被强迫下线, ServerFixture.HeartBeat(first));
                Assert.True(SpinWait.SpinUntil(() => !first.IsLogged, 5000));
                Assert.Equal(ErrorCode.Success, second.GetUserInfo(out info));
                second.Logout();
            }
        }

        [Fact]
        public void WrongPasswordBringsACaptchaAndWrongCaptchasAreRefused()
        {
            using (ClienManager manager = fixture.Connect())
            {
                byte[] image;
                Assert.Equal(ErrorCode.Success, manager.CreateLoginSession(fixture.Account, out image));
                // No captcha is required before any failed attempt, so the session image is null.
                Assert.Null(image);
                Assert.Equal(ErrorCode.LOGIN_PWD_ERROR, manager.Login(ServerFixture.Secure("wrong"), "", "", true));

                Assert.Equal(ErrorCode.Success, manager.GetVerCode(out image));
                using (Bitmap bitmap = new Bitmap(new MemoryStream(image))) Assert.True(bitmap.Width > 0);
                Assert.Equal(ErrorCode.VERIFY_CODE_ERROR, manager.CheckVerCode("x"));
                Assert.Equal(ErrorCode.Success, manager.CheckVerCode(fixture.Captcha(fixture.Account)));
                // Although CheckVerCode accepted the right code, Login checks its own captcha
                // argument, so passing "x" there still fails.
                Assert.Equal(ErrorCode.LOGIN_VERIFY_ERROR, manager.Login(ServerFixture.Secure(fixture.Password), "x", "", true));

                Assert.Equal(ErrorCode.Success, manager.CreateLoginSession(fixture.Account, out image));
                // After these failures the next login session comes with a captcha image, and
                // login succeeds only when the captcha is supplied.
                Assert.NotNull(image);
                Assert.Equal(ErrorCode.Success, manager.Login(ServerFixture.Secure(fixture.Password), fixture.Captcha(fixture.Account), "", true));
                manager.Logout();
            }
        }

        [Fact]
        public void RevokedRegistrationIsUndone()
        {
            string email = "revoked@example.com";
            // Talks to UserClient directly on the user port, so the registration can run inside a
            // transaction.
            using (UserClient client = new UserClient("127.0.0.1", fixture.Server.UserPort))
            {
                byte[] image;
                long transactionID, userID;
                Assert.Equal(ErrorCode.Success, client.VerEMail(email, out image));
                string code = fixture.MailCode(email);
                // The mailed code becomes the AES key for the requests that follow, so it is set
                // before CreateTransaction and Register.
                client.SetAesCodec(new AesCodec(code));
                Assert.Equal(ErrorCode.Success, client.CreateTransaction(1, out transactionID));
                Assert.Equal(ErrorCode.Success, client.Register(email, code, "PWD", "", 16, new byte[16], 16, new byte[16], "", "", transactionID, out userID));
                // EMAIL_HAS_EXIST shows the account already exists while the transaction is still
                // open.
                Assert.Equal(ErrorCode.EMAIL_HAS_EXIST, client.VerEMail(email, out image));
                Assert.Equal(ErrorCode.Success, client.RevokeTransaction(transactionID));
            }
            using (ClienManager manager = fixture.Connect())
            {
                byte[] image;
                // After RevokeTransaction the account is gone: login finds no such user, and the
                // address can register again.
                Assert.Equal(ErrorCode.USER_ID_NOT_FIND, manager.CreateLoginSession(email, out image));
                Assert.Equal(ErrorCode.Success, manager.CreateRegisterSession(email, out image));
            }
        }

        [Fact]
        public void HintIsMailedToTheAccount()
        {
            using (ClienManager manager = fixture.Connect())
            {
                Assert.Equal(ErrorCode.Success, manager.GetHint(fixture.Account));
                // The test expects the text "my hint" in the logged mail line with this prefix. An
                // unknown address gets USER_ID_NOT_FIND instead.
                Assert.Equal("my hint", fixture.LastLog("mail to " + fixture.Account + ": password hint "));
                Assert.Equal(ErrorCode.USER_ID_NOT_FIND, manager.GetHint("nobody@example.com"));
            }
        }

        [Fact]
        public void ChangedPasswordLogsInAndTheOldOneIsRefused()
        {
            string email = fixture.Register("old password");
            // The sample is encrypted before the change, so the later decrypt shows the data key
            // survives it.
            byte[] sample = EncryptWithDataKey(email, "old password");
            using (ClienManager manager = fixture.LogIn(email, "old password"))
            {
                byte[] image;
                // A wrong current password is refused and changes nothing, since the next call
                // with the real one succeeds.
                Assert.Equal(ErrorCode.OLD_PWD_ERROR, manager.ChangePassword("wrong", "new password", "new hint"));
                Assert.Equal(ErrorCode.Success, manager.ChangePassword("old password", "new password", "new hint"));
                manager.Logout();
                Assert.Equal(ErrorCode.Success, manager.CreateLoginSession(email, out image));
                Assert.Equal(ErrorCode.LOGIN_PWD_ERROR, manager.Login(ServerFixture.Secure("old password"), "", "", true));
            }
            using (ClienManager manager = fixture.LogIn(email, "new password"))
            {
                // Decrypting the sample from before the change, plus a working RSA pair, shows the
                // new password unlocks the same keys.
                Assert.Equal(Data, manager.DecryptAesData(sample, Data.Length));
                AssertRsaKey(manager);
                manager.Logout();
            }
        }

        [Fact]
        public void UserInfoIsStored()
        {
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                ClientUserInfo info;
                Assert.Equal(ErrorCode.Success, manager.SetUserInfo(new ClientUserInfo { Nickname = "小明", Description = "about me", Gender = Gender.Female, Age = 30, EMail = "contact@example.com" }));
                Assert.Equal(ErrorCode.Success, manager.GetUserInfo(out info));
                // Age is boxed as byte because Assert.Equal on object arrays compares elements
                // with Equals, and a boxed int 30 does not equal a boxed byte 30.
                Assert.Equal(new object[] { "小明", "about me", Gender.Female, (byte)30, "contact@example.com" }, new object[] { info.Nickname, info.Description, info.Gender, info.Age, info.EMail });
                manager.Logout();
            }
        }

        [Fact]
        public void HeadPortraitComesInEachPreviewSize()
        {
            byte[] png;
            // The upload is a 400 by 300 PNG; the previews are expected at widths 200, 100 and 50
            // for big, middle and small.
            using (Bitmap bitmap = new Bitmap(400, 300))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                byte[] image;
                DateTime time;
                Assert.Equal(ErrorCode.Success, manager.SetHeadPortrait(png));
                Assert.Equal(ErrorCode.Success, manager.GetHeadPortrait(PreviewType.PreviewOriginalSize, out image));
                // The original size comes back byte for byte identical to what was uploaded.
                Assert.Equal(png, image);
                PreviewType[] types = { PreviewType.PreviewBigSize, PreviewType.PreviewMiddleSize, PreviewType.PreviewSmallSize };
                int[] widths = { 200, 100, 50 };
                for (int i = 0; i < types.Length; i++)
                {
                    // Previews use the overload that takes a user ID, here the logged-in user's
                    // own.
                    Assert.Equal(ErrorCode.Success, manager.GetHeadPortrait(manager.UserID, types[i], out image));
                    using (Bitmap preview = new Bitmap(new MemoryStream(image))) Assert.Equal(widths[i], preview.Width);
                }
                Assert.Equal(ErrorCode.Success, manager.GetHeadPortraitChangeTime(out time));
                // The change time is compared with the local DateTime.Now, within a minute either
                // way.
                Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                manager.Logout();
            }
        }

        [Fact]
        public void BindingEmailMovesTheAccount()
        {
            string email = fixture.Register("password");
            string newEmail = "moved." + email;
            using (ClienManager manager = fixture.LogIn(email, "password"))
            {
                Assert.Equal(ErrorCode.Success, manager.GetBindingEmailVerCode(newEmail));
                // Argument order matters: ModifyBindingEmail takes the code for the current
                // address first and the new address's code second. Swapped, the codes are refused.
                Assert.Equal(ErrorCode.VERIFY_CODE_ERROR, manager.ModifyBindingEmail(fixture.MailCode(newEmail), fixture.MailCode(email)));
                Assert.Equal(ErrorCode.Success, manager.ModifyBindingEmail(fixture.MailCode(email), fixture.MailCode(newEmail)));
                Assert.Equal(newEmail, manager.UserEmail);
                manager.Logout();
            }
            // Logging in with the new address proves the account moved.
            using (ClienManager manager = fixture.LogIn(newEmail, "password")) manager.Logout();
        }

        [Fact]
        public void BugReportIsLogged()
        {
            using (ClienManager manager = fixture.LogIn(fixture.Account, fixture.Password))
            {
                Assert.Equal(ErrorCode.Success, manager.UploadBug("crash on start"));
                // The test expects the report text to follow this prefix in the fixture's log.
                Assert.Equal("crash on start", fixture.LastLog("bug report from " + fixture.Account + ": "));
                manager.Logout();
            }
        }

        /// <summary>
        /// The e-mail code and the certificate password are the keys of their requests, so wrong
        /// ones must be refused by their codes, not make the request unreadable.
        /// </summary>
        [Fact]
        public void WrongEmailCodeAndCertificatePasswordAreRefusedAndTheCertificateSetsANewPassword()
        {
            string email = "certificate@example.com";
            using (ClienManager manager = fixture.Connect())
            {
                byte[] image;
                long userID;
                Assert.Equal(ErrorCode.Success, manager.CreateRegisterSession(email, out image));
                Assert.Equal(ErrorCode.VERIFY_CODE_ERROR, manager.Register("wrong", ServerFixture.Secure("forgotten"), "hint", "", "", out userID));
                Assert.Equal(ErrorCode.Success, manager.Register(fixture.MailCode(email), ServerFixture.Secure("forgotten"), "hint", "", "", out userID));
            }
            byte[] sample = EncryptWithDataKey(email, "forgotten");
            CertInfo cert;
            using (ClienManager manager = fixture.LogIn(email, "forgotten"))
            {
                // Passing null as the old password is accepted while no certificate password
                // exists yet.
                Assert.Equal(ErrorCode.Success, manager.ModifyCertPasswrod(null, ServerFixture.Secure("cert password")));
                Assert.True(manager.SetCertPassword);
                Assert.Equal(ErrorCode.PWD_ERROR_CODE, manager.ModifyCertPasswrod(ServerFixture.Secure("wrong"), ServerFixture.Secure("other")));
                // The certificate is kept across sessions and is imported below from a fresh
                // connection that is not logged in.
                Assert.Equal(ErrorCode.Success, manager.CreateCert(out cert));
                manager.Logout();
            }
            using (ClienManager manager = fixture.Connect())
            {
                byte[] image;
                Assert.Equal(ErrorCode.Success, manager.CreateLoginSession(email, out image));
                // ImportCert takes the certificate password, then a new login password and a hint.
                // A wrong certificate password is refused with PWD_ERROR_CODE.
                Assert.Equal(ErrorCode.PWD_ERROR_CODE, manager.ImportCert(cert, ServerFixture.Secure("wrong"), ServerFixture.Secure("reset"), "hint"));
                Assert.Equal(ErrorCode.Success, manager.ImportCert(cert, ServerFixture.Secure("cert password"), ServerFixture.Secure("reset"), "hint"));
                Assert.True(manager.IsLogged);
                // Importing logs the session in, and decrypting the earlier sample shows the data
                // key was recovered through the certificate.
                Assert.Equal(Data, manager.DecryptAesData(sample, Data.Length));
                AssertRsaKey(manager);
                manager.Logout();
            }
        }

        [Fact]
        public void ScannedQRCodeLogsIn()
        {
            byte[] sample = EncryptWithDataKey(fixture.Account, fixture.Password);
            using (ClienManager manager = fixture.Connect())
            {
                byte[] image;
                string code;
                QRLoginResult result;
                Assert.Equal(ErrorCode.Success, manager.CreateQRCodeLoginSession(ClientType.WindowsPC, "pc", out image, out code));
                // Before the code is scanned the result is not Success, even though the request
                // itself succeeds.
                Assert.Equal(ErrorCode.Success, manager.GetQRCodeLoginResult("", out result));
                Assert.NotEqual(QRLoginResult.Success, result);
                // ScanLoginCode takes the session code, account and password joined by spaces, and
                // here it plays the part of a phone scanning the QR code.
                Assert.Equal(ErrorCode.Success, fixture.Server.ScanLoginCode(code + " " + fixture.Account + " " + fixture.Password));
                Assert.Equal(ErrorCode.Success, manager.GetQRCodeLoginResult("", out result));
                Assert.Equal(QRLoginResult.Success, result);
                Assert.True(manager.IsLogged);
                Assert.Equal(fixture.Account, manager.UserEmail);
                Assert.Equal(Data, manager.DecryptAesData(sample, Data.Length));
                AssertRsaKey(manager);
                manager.Logout();

                // The same manager can open a new QR session after Logout. Once that session is
                // cancelled, scanning its code fails with SESSION_ID_ERROR.
                Assert.Equal(ErrorCode.Success, manager.CreateQRCodeLoginSession(ClientType.WindowsPC, "pc", out image, out code));
                Assert.Equal(ErrorCode.Success, manager.CancelQRCodeLoginSession());
                Assert.Equal(ErrorCode.SESSION_ID_ERROR, fixture.Server.ScanLoginCode(code + " " + fixture.Account + " " + fixture.Password));
            }
        }
    }
}
