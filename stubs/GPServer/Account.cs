// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：注册、密码、个人资料、头像、
// 绑定邮箱、Bug 报告和证书。没有邮件服务器，邮件写入日志。
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    public partial class Session
    {
        /// <summary>
        ///     注册会话的邮箱及寄去的验证码
        /// </summary>
        public string RegisterEmail { get; set; }

        public string EmailCode { get; set; }

        /// <summary>
        ///     要绑定的新邮箱，以及寄往原邮箱和新邮箱的验证码
        /// </summary>
        public string BindEmail { get; set; }

        public string BindOldCode { get; set; }

        public string BindNewCode { get; set; }

        /// <summary>
        ///     已导入证书，可不凭原密码改密码
        /// </summary>
        public bool CertImported { get; set; }
    }

    public partial class User
    {
        /// <summary>
        ///     头像原图及其更改时间（Unix 秒）
        /// </summary>
        public byte[] HeadPortrait { get; set; }

        public uint HeadPortraitTime { get; set; }

        /// <summary>
        ///     证书密码 MD5，未设置时为 null
        /// </summary>
        public string CertPasswordMD5 { get; set; }
    }

    public partial class Server
    {
        /// <summary>
        ///     加密所发证书的服务器密钥
        /// </summary>
        private readonly AesCodec m_CertCodec = new AesCodec(Guid.NewGuid().ToByteArray());

        /// <summary>
        ///     指令中的用户：0 为会话的用户
        /// </summary>
        private User TargetUser(Call call, long userID)
        {
            User user;
            if (userID == 0) return call.Session.User;
            return m_Users.TryGetValue(userID, out user) && user.Active ? user : null;
        }

        [Command(CommandCode.VerEMailArg, Access.Anyone)]
        private ErrorCode VerEMail(Call call)
        {
            string email = Call.ReadString(call.RawReader);
            if (FindUser(email) != null) return ErrorCode.EMAIL_HAS_EXIST;
            Session session = NewSession();
            session.RegisterEmail = email;
            session.EmailCode = NewCode(6);
            // 注册会话以邮件验证码为密钥，客户端的 Register 也如此
            session.Key = new AesCodec(session.EmailCode);
            Mail(email, "e-mail code " + session.EmailCode);
            call.RawReply = true;
            call.Writer.Write(session.ID);
            call.Writer.Write((ushort)0);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     邮箱验证码是注册请求的密钥，验证码不对时请求读不出；客户端这时也读错了事务号，撤不了这次的事务，
        ///     所以验证码不对时撤销会话的事务
        /// </summary>
        [Command(CommandCode.RegisterArg, Access.Session)]
        private ErrorCode Register(Call call)
        {
            BinaryReader reader = call.Reader;
            ErrorCode code;
            try
            {
                code = RegisterUser(call, reader);
            }
            catch (EndOfStreamException)
            {
                code = ErrorCode.VERIFY_CODE_ERROR;
            }
            if (code == ErrorCode.VERIFY_CODE_ERROR)
            {
                foreach (Transaction transaction in m_Transactions.Values.Where(t => t.Session == call.Session).ToList()) Revoke(transaction);
            }
            return code;
        }

        private ErrorCode RegisterUser(Call call, BinaryReader reader)
        {
            string email = Call.ReadString(reader);
            string emailCode = Call.ReadString(reader);
            string password = Call.ReadString(reader);
            string hint = Call.ReadString(reader);
            byte keyLength = reader.ReadByte();
            byte[] key = reader.ReadBytes(Function.GetAesDataLength(keyLength));
            ushort privateKeyLength = reader.ReadUInt16();
            byte[] privateKey = reader.ReadBytes(Function.GetAesDataLength(privateKeyLength));
            string verCode = Call.ReadString(reader);
            string activationCode = Call.ReadString(reader);
            Transaction transaction = FindTransaction(call, reader.ReadInt64());

            Session session = call.Session;
            if (email != session.RegisterEmail || emailCode != session.EmailCode || !MatchCaptcha(session, verCode)) return ErrorCode.VERIFY_CODE_ERROR;
            if (FindUser(email) != null) return ErrorCode.EMAIL_HAS_EXIST;
            if (transaction == null) return ErrorCode.InvalidParameters;
            // 凭激活码加入域
            Domain domain = m_Domains.Find(d => d.ActivationCode == activationCode);
            if (activationCode != "" && domain == null) return ErrorCode.ACTIVE_CODE_NOT_FIND;
            User user = new User
            {
                ID = NextID(),
                Email = email,
                PasswordMD5 = password,
                Hint = hint,
                EncryptedKeyLength = keyLength,
                EncryptedKey = key,
                PrivateKeyLength = privateKeyLength,
                PrivateKey = privateKey,
                DomainID = domain == null ? 0 : domain.ID,
                Info = new BaseUserInfo { Nickname = "", Description = "", EMail = email }
            };
            m_Users.Add(user.ID, user);
            transaction.User = user;
            transaction.Done(() => m_Users.Remove(user.ID));
            transaction.Commit.Add(() => user.Active = true);
            call.Writer.Write(user.ID);
            Log("{0} registered in transaction {1}", email, transaction.ID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetHintArg, Access.Anyone)]
        private ErrorCode GetHint(Call call)
        {
            User user = FindUser(Call.ReadString(call.RawReader));
            if (user == null || !user.Active) return ErrorCode.USER_ID_NOT_FIND;
            Mail(user.Email, "password hint " + user.Hint);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ChangePasswordArg, Access.Session)]
        private ErrorCode ChangePassword(Call call)
        {
            Session session = call.Session;
            if (!session.Logged && !session.CertImported) return ErrorCode.NotLogged;
            BinaryReader reader = call.Reader;
            string password = Call.ReadString(reader);
            string newPassword = Call.ReadString(reader);
            string hint = Call.ReadString(reader);
            byte keyLength = reader.ReadByte();
            byte[] key = reader.ReadBytes(Function.GetAesDataLength(keyLength));

            User user = session.User;
            if (!session.CertImported && !string.Equals(password, user.PasswordMD5, StringComparison.OrdinalIgnoreCase)) return ErrorCode.OLD_PWD_ERROR;
            user.PasswordMD5 = newPassword;
            user.Hint = hint;
            user.EncryptedKeyLength = keyLength;
            user.EncryptedKey = key;
            session.CertImported = false;
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetUserInfoArg, Access.Login)]
        private ErrorCode GetUserInfo(Call call)
        {
            User user = TargetUser(call, call.Reader.ReadInt64());
            if (user == null) return ErrorCode.USER_ID_NOT_FIND;
            call.WriteString(user.Info.Nickname);
            call.WriteString(user.Info.Description);
            call.Writer.Write((byte)user.Info.Gender);
            call.Writer.Write(user.Info.Age);
            call.WriteString(user.Info.EMail);
            return ErrorCode.Success;
        }

        [Command(CommandCode.SetUserInfoArg, Access.Login)]
        private ErrorCode SetUserInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            call.Session.User.Info = new BaseUserInfo
            {
                Nickname = Call.ReadString(reader),
                Description = Call.ReadString(reader),
                Gender = (Gender)reader.ReadByte(),
                Age = reader.ReadByte(),
                EMail = Call.ReadString(reader)
            };
            return ErrorCode.Success;
        }

        [Command(CommandCode.SetHeadPortraitArg, Access.Login)]
        private ErrorCode SetHeadPortrait(Call call)
        {
            User user = call.Session.User;
            user.HeadPortrait = call.Reader.ReadBytes(call.Reader.ReadInt32());
            user.HeadPortraitTime = Function.LocalToUtcDateTime(DateTime.Now);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetHeadPortraitArg, Access.Login)]
        private ErrorCode GetHeadPortrait(Call call)
        {
            User user = TargetUser(call, call.Reader.ReadInt64());
            PreviewType type = (PreviewType)call.Reader.ReadByte();
            if (user == null) return ErrorCode.USER_ID_NOT_FIND;
            if (user.HeadPortrait == null) return ErrorCode.NonContent;
            byte[] image = user.HeadPortrait;
            if (type != PreviewType.PreviewOriginalSize) image = Preview(image, type == PreviewType.PreviewBigSize ? 200 : type == PreviewType.PreviewMiddleSize ? 100 : 50);
            call.Writer.Write(image.Length);
            call.Writer.Write(image);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     预览图：长边缩到不超过 size 的 PNG
        /// </summary>
        private static byte[] Preview(byte[] data, int size)
        {
            using (Image image = Image.FromStream(new MemoryStream(data)))
            {
                double scale = Math.Min(1, (double)size / Math.Max(image.Width, image.Height));
                using (Bitmap preview = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (MemoryStream output = new MemoryStream())
                {
                    preview.Save(output, ImageFormat.Png);
                    return output.ToArray();
                }
            }
        }

        [Command(CommandCode.GetHeadPortraitChangeTimeArg, Access.Login)]
        private ErrorCode GetHeadPortraitChangeTime(Call call)
        {
            User user = TargetUser(call, call.Reader.ReadInt64());
            if (user == null) return ErrorCode.USER_ID_NOT_FIND;
            if (user.HeadPortrait == null) return ErrorCode.NonContent;
            call.Writer.Write(user.HeadPortraitTime);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetBindingEmailVerCodeArg, Access.Login)]
        private ErrorCode GetBindingEmailVerCode(Call call)
        {
            string email = Call.ReadString(call.Reader);
            if (FindUser(email) != null) return ErrorCode.EMAIL_HAS_EXIST;
            Session session = call.Session;
            session.BindEmail = email;
            session.BindOldCode = NewCode(6);
            session.BindNewCode = NewCode(6);
            Mail(session.User.Email, "e-mail code " + session.BindOldCode);
            Mail(email, "e-mail code " + session.BindNewCode);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ModifyBindingEmailArg, Access.Login)]
        private ErrorCode ModifyBindingEmail(Call call)
        {
            string oldCode = Call.ReadString(call.Reader);
            string newCode = Call.ReadString(call.Reader);
            Session session = call.Session;
            if (session.BindEmail == null || oldCode != session.BindOldCode || newCode != session.BindNewCode) return ErrorCode.VERIFY_CODE_ERROR;
            Log("{0} now bound to {1}", session.User.Email, session.BindEmail);
            session.User.Email = session.BindEmail;
            session.BindEmail = null;
            return ErrorCode.Success;
        }

        [Command(CommandCode.UploadBugArg, Access.Anyone)]
        private ErrorCode UploadBug(Call call)
        {
            byte[] bug = call.Reader.ReadBytes(call.Reader.ReadUInt16());
            Session session = call.Session;
            Log("bug report from {0}: {1}", session != null && session.Logged ? session.User.Email : "anonymous", Encoding.UTF8.GetString(bug));
            return ErrorCode.Success;
        }

        /// <summary>
        ///     发证书：以服务器密钥加密 用户 ID | ushort 长度 | 客户端的证书数据
        /// </summary>
        [Command(CommandCode.CreateCertArg, Access.Login)]
        private ErrorCode CreateCert(Call call)
        {
            byte[] data = call.Reader.ReadBytes(call.Reader.ReadUInt16());
            MemoryStream plain = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(plain);
            writer.Write(call.Session.User.ID);
            writer.Write((ushort)data.Length);
            writer.Write(data);
            byte[] cert = m_CertCodec.Encrypt(plain.GetBuffer(), 0, (int)plain.Length);
            call.Writer.Write((ushort)cert.Length);
            call.Writer.Write(cert);
            return ErrorCode.Success;
        }

        [Command(CommandCode.ModifyCertPasswrodArg, Access.Login)]
        private ErrorCode ModifyCertPasswrod(Call call)
        {
            string password = Call.ReadString(call.Reader);
            string newPassword = Call.ReadString(call.Reader);
            User user = call.Session.User;
            // 首次设置时原密码为空
            if (!string.Equals(password, user.CertPasswordMD5 ?? "", StringComparison.OrdinalIgnoreCase)) return ErrorCode.PWD_ERROR_CODE;
            user.CertPasswordMD5 = newPassword;
            return ErrorCode.Success;
        }

        /// <summary>
        ///     导入证书：登录会话改用证书密码为密钥（客户端也如此），交还证书中的数据，此后可不凭原密码改密码
        /// </summary>
        [Command(CommandCode.ImportCertArg, Access.Session)]
        private ErrorCode ImportCert(Call call)
        {
            Session session = call.Session;
            User user = session.User;
            if (user == null) return ErrorCode.USER_ID_NOT_FIND;
            if (user.CertPasswordMD5 == null) return ErrorCode.PWD_ERROR_CODE;
            session.Key = new AesCodec(user.CertPasswordMD5);
            BinaryReader reader = call.Reader;
            byte[] cert;
            try
            {
                cert = reader.ReadBytes(reader.ReadUInt16());
                if (Call.ReadString(reader) != user.CertPasswordMD5) return ErrorCode.PWD_ERROR_CODE;
            }
            catch (EndOfStreamException)
            {
                // 证书密码是请求的密钥，密码不对时请求读不出
                return ErrorCode.PWD_ERROR_CODE;
            }

            BinaryReader plain = new BinaryReader(new MemoryStream(m_CertCodec.Decrypt(cert, 0, cert.Length)));
            if (plain.ReadInt64() != user.ID) return ErrorCode.USER_ID_NOT_FIND;
            byte[] data = plain.ReadBytes(plain.ReadUInt16());
            session.CertImported = true;
            call.Writer.Write((ushort)data.Length);
            call.Writer.Write(data);
            return ErrorCode.Success;
        }
    }
}
