// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：登录会话、验证码、登录、
// 心跳、注销，以及扫码登录（手机也由替身代替：ScanLoginCode 读手机扫到的一行）。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    public partial class Session
    {
        /// <summary>
        ///     待输入的图形验证码，null 表示不要求
        /// </summary>
        public string Captcha { get; set; }

        /// <summary>
        ///     扫码登录会话，尚未取得结果
        /// </summary>
        public bool QRCode { get; set; }

        /// <summary>
        ///     手机确认后：以二维码中的密钥加密的数据密钥及其明文长度
        /// </summary>
        public byte[] QRKey { get; set; }

        public byte QRKeyLength { get; set; }
    }

    public partial class User
    {
        /// <summary>
        ///     连续输错密码的次数，不为 0 时登录要图形验证码
        /// </summary>
        public int FailedLogins { get; set; }
    }

    public partial class Server
    {
        /// <summary>
        ///     七段数码管各笔画（a 至 g）的位置和各数字点亮的笔画
        /// </summary>
        private static readonly Rectangle[] Strokes =
        {
            new Rectangle(3, 0, 10, 3), new Rectangle(13, 3, 3, 12), new Rectangle(13, 18, 3, 12), new Rectangle(3, 30, 10, 3),
            new Rectangle(0, 18, 3, 12), new Rectangle(0, 3, 3, 12), new Rectangle(3, 15, 10, 3)
        };
        private static readonly int[] Digits = { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07, 0x7F, 0x6F };

        /// <summary>
        ///     为会话出新的图形验证码，返回其 PNG 图片
        /// </summary>
        private byte[] NewCaptcha(Session session)
        {
            session.Captcha = NewCode(4);
            Log("captcha for {0}: {1}", session.User == null ? "?" : session.User.Email, session.Captcha);
            using (Bitmap bitmap = new Bitmap(session.Captcha.Length * 20 + 4, 37))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream output = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < session.Captcha.Length; i++)
                {
                    for (int j = 0; j < Strokes.Length; j++)
                    {
                        if ((Digits[session.Captcha[i] - '0'] >> j & 1) == 0) continue;
                        Rectangle stroke = Strokes[j];
                        stroke.Offset(2 + i * 20, 2);
                        graphics.FillRectangle(Brushes.Black, stroke);
                    }
                }
                bitmap.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        private static bool MatchCaptcha(Session session, string verCode)
        {
            return session.Captcha == null || session.Captcha == verCode;
        }

        /// <summary>
        ///     会话登录为 user。该账号已在别的会话登录时：force 则把那些会话挤下线，否则拒绝
        /// </summary>
        private ErrorCode LogIn(Session session, User user, bool force)
        {
            List<Session> others = m_Sessions.Values.Where(s => s != session && s.Logged && !s.Kicked && s.User == user).ToList();
            if (others.Count > 0 && !force) return ErrorCode.用户已经登录;
            foreach (Session other in others) other.Kicked = true;
            session.User = user;
            session.Logged = true;
            user.CanSendNotification = NotificationSenders.Exists(s => string.Equals(s, user.Email, StringComparison.OrdinalIgnoreCase));
            Log("{0} logged in", user.Email);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     登录和扫码登录应答的用户信息
        /// </summary>
        private static void WriteLoginInfo(Call call, User user, byte keyLength, byte[] key)
        {
            call.Writer.Write(user.ID);
            call.Writer.Write(keyLength);
            call.Writer.Write(key);
            call.WriteString(user.Email);
            call.Writer.Write(user.DomainID);
            call.Writer.Write(user.CertPasswordMD5 != null);
            call.Writer.Write(user.CanSendNotification);
        }

        [Command(CommandCode.CreateSessionArg, Access.Anyone)]
        private ErrorCode CreateSession(Call call)
        {
            User user = FindUser(Call.ReadString(call.RawReader));
            if (user == null || !user.Active) return ErrorCode.USER_ID_NOT_FIND;
            Session session = NewSession();
            session.User = user;
            byte[] image = user.FailedLogins > 0 ? NewCaptcha(session) : new byte[0];
            call.RawReply = true;
            call.Writer.Write(session.ID);
            call.Writer.Write((ushort)image.Length);
            call.Writer.Write(image);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetVerCodeArg, Access.Session)]
        private ErrorCode GetVerCode(Call call)
        {
            byte[] image = NewCaptcha(call.Session);
            call.RawReply = true;
            // 客户端先跳过两个字节，再读图片类型（0：PNG）和长度
            call.Writer.Write((ushort)0);
            call.Writer.Write((ushort)0);
            call.Writer.Write((ushort)image.Length);
            call.Writer.Write(image);
            return ErrorCode.Success;
        }

        [Command(CommandCode.CheckVerCodeArg, Access.Session)]
        private ErrorCode CheckVerCode(Call call)
        {
            return MatchCaptcha(call.Session, Call.ReadString(call.RawReader)) ? ErrorCode.Success : ErrorCode.VERIFY_CODE_ERROR;
        }

        [Command(CommandCode.LoginArg, Access.Session)]
        private ErrorCode Login(Call call)
        {
            BinaryReader reader = call.RawReader;
            string password = Call.ReadString(reader);
            string key = Call.ReadString(reader);
            reader.ReadByte();
            Call.ReadString(reader);
            string verCode = Call.ReadString(reader);
            bool force = reader.ReadByte() != 0;

            Session session = call.Session;
            User user = session.User;
            if (user == null) return ErrorCode.USER_ID_NOT_FIND;
            if (!MatchCaptcha(session, verCode)) return ErrorCode.LOGIN_VERIFY_ERROR;
            if (!string.Equals(password, user.PasswordMD5, StringComparison.OrdinalIgnoreCase))
            {
                user.FailedLogins++;
                NewCaptcha(session);
                return ErrorCode.LOGIN_PWD_ERROR;
            }
            ErrorCode code = LogIn(session, user, force);
            if (code != ErrorCode.Success) return code;
            user.FailedLogins = 0;
            session.Captcha = null;
            session.Key = new AesCodec(key);
            call.RawReply = true;
            WriteLoginInfo(call, user, user.EncryptedKeyLength, user.EncryptedKey);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetPrivateKeyArg, Access.Login)]
        private ErrorCode GetPrivateKey(Call call)
        {
            call.Writer.Write(call.Session.User.PrivateKeyLength);
            call.Writer.Write(call.Session.User.PrivateKey);
            return ErrorCode.Success;
        }

        [Command(CommandCode.HeartBeat, Access.Login)]
        private ErrorCode HeartBeat(Call call)
        {
            return ErrorCode.Success;
        }

        [Command(CommandCode.Logout, Access.Login)]
        private ErrorCode Logout(Call call)
        {
            EndSession(call.Session);
            Log("{0} logged out", call.Session.User.Email);
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateQRCodeLoginSessionArg, Access.Anyone)]
        private ErrorCode CreateQRCodeLoginSession(Call call)
        {
            call.RawReader.ReadByte();
            Call.ReadString(call.RawReader);
            Session session = NewSession();
            session.QRCode = true;
            call.RawReply = true;
            call.Writer.Write(session.ID);
            call.Writer.Write((ushort)0);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetQRCodeLoginResultArg, Access.Session)]
        private ErrorCode GetQRCodeLoginResult(Call call)
        {
            Call.ReadString(call.RawReader);
            Session session = call.Session;
            if (!session.QRCode) return ErrorCode.SESSION_ID_ERROR;
            call.RawReply = true;
            if (session.QRKey == null)
            {
                // 手机尚未确认
                call.Writer.Write((byte)0);
                return ErrorCode.Success;
            }
            ErrorCode code = LogIn(session, session.User, false);
            if (code != ErrorCode.Success) return code;
            session.QRCode = false;
            call.Writer.Write((byte)QRLoginResult.Success);
            WriteLoginInfo(call, session.User, session.QRKeyLength, session.QRKey);
            return ErrorCode.Success;
        }

        [Command(CommandCode.CancelQRCodeLoginSessionArg, Access.Session)]
        private ErrorCode CancelQRCodeLoginSession(Call call)
        {
            EndSession(call.Session);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     手机（替身）扫到二维码并由其账号确认登录。line 为 "LOGINCODE 十六进制 账号 密码"，
        ///     十六进制为 ushort 0 | 32 字节会话 ID | 会话密钥 | 数据密钥的加密密钥（各带一字节长度）
        /// </summary>
        public ErrorCode ScanLoginCode(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 4);
            if (parts.Length < 4 || parts[0] != "LOGINCODE") return ErrorCode.InvalidParameters;
            string id;
            byte[] sessionKey, dataKeyKey;
            try
            {
                byte[] data = new byte[parts[1].Length / 2];
                for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(parts[1].Substring(i * 2, 2), 16);
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                reader.ReadUInt16();
                id = Hex(reader.ReadBytes(32));
                sessionKey = reader.ReadBytes(reader.ReadByte());
                dataKeyKey = reader.ReadBytes(reader.ReadByte());
            }
            catch (Exception)
            {
                return ErrorCode.InvalidParameters;
            }

            lock (m_Lock)
            {
                Session session;
                if (!m_Sessions.TryGetValue(id, out session) || !session.QRCode) return ErrorCode.SESSION_ID_ERROR;
                User user = FindUser(parts[2]);
                if (user == null || !user.Active) return ErrorCode.USER_ID_NOT_FIND;
                if (!string.Equals(MD5Convert.MD5String(parts[3], true), user.PasswordMD5, StringComparison.OrdinalIgnoreCase)) return ErrorCode.LOGIN_PWD_ERROR;
                // 手机凭密码解开数据密钥，再以二维码中的密钥加密交给电脑
                byte[] dataKey = Decrypt(new AesCodec(parts[3]), user.EncryptedKey, user.EncryptedKeyLength);
                session.QRKey = new AesCodec(dataKeyKey).Encrypt(dataKey, 0, dataKey.Length);
                session.QRKeyLength = (byte)dataKey.Length;
                session.Key = new AesCodec(sessionKey);
                session.User = user;
                Log("phone confirmed the login code for {0}", user.Email);
                return ErrorCode.Success;
            }
        }
    }
}
