/*
 * Wraps each user-level server command as one method: each method encodes its arguments into a
 * payload, hands SendCommand a command code, the declared payload size, a writer delegate and an
 * optional reader delegate, and passes the parsed reply back through locals that the reader
 * delegate captures. Several calls share state on this instance and so depend on order.
 * CreateSession, VerEMail or CreateQRCodeLoginSession store the 32-byte session ID. Login and
 * GetQRCodeLoginResult fill the account properties and start the keep-alive. Login, ImportCert and
 * CreateQRCodeLoginSession replace the AES codec that AesCodec returns. GetBindingEmailVerCode
 * remembers the address that ModifyBindingEmail later commits. Counts read from replies go through
 * CheckLength before any array is allocated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Drawing;
using System.IO;
using GPProtocol;
using GPProtocol.Entity;
using GPCommon;

namespace GPClient
{
	/// <summary>
	/// Besides the command wrappers, the class keeps per-connection state: the session ID, the
	/// current codec, the cached account and key fields, and a pending new email address. Each of
	/// these is written only when a matching reply reports Success.
	/// </summary>
	internal class UserClient : ClientBase
	{
		#region Property

		#region SessionID
		/// <summary>
		/// 回话ID
		/// </summary>
		private byte[] m_SessionID = null;
		/// <summary>
		/// 回话ID
		/// </summary>
		protected internal override byte[] SessionID
		{
			// Stays null until a CreateSession, VerEMail or CreateQRCodeLoginSession reply reports
			// Success. After that it always holds the 32 bytes read from that reply, and a later
			// successful call of any of the three replaces it.
			get { return m_SessionID; }
		}
		#endregion
		#region AesCodec
		/// <summary>
		/// 加密解密算法
		/// </summary>
		private AesCodec m_AesCodec;
		/// <summary>
		/// 加密解密算法
		/// </summary>
		public override AesCodec AesCodec
		{
			get
			{
				// Returns whichever codec was assigned last. The assignment may come from
				// SetAesCodec, Login, ImportCert or CreateQRCodeLoginSession, so its value depends
				// on the order in which those methods were called.
				return this.m_AesCodec;
			}
		}
		/// <summary>
		/// 设置加密算法
		/// </summary>
		/// <param name="codec">加密算法</param>
		internal void SetAesCodec( AesCodec codec )
		{
			// Replaces the codec outright. Login, ImportCert and CreateQRCodeLoginSession assign
			// the same field themselves and overwrite whatever was set here.
			this.m_AesCodec = codec;
		}
		#endregion
		#endregion
		#region Function
		#region 重载
		#region public UserClient( string server, int port )
		/// <summary>
		/// 实例化一个用户客户端对象
		/// </summary>
		/// <param name="server">服务器地址</param>
		/// <param name="port">端口</param>
		public UserClient( string server, int port )
			: base( server, port )
		{

		}
		#endregion
		#endregion
		#region 获取加密后的密钥
		/// <summary>
		///  获取加密后的密钥
		/// </summary>
		/// <returns></returns>
		public byte[] EncryptedKey
		{
			// Filled from the Login or QR-login reply and overwritten by a successful
			// ChangePassword. It holds the bytes exactly as received or supplied, without decoding
			// them.
			get;
			protected set;
		}
		#endregion
		#region 加密后的密钥的长度
		/// <summary>
		/// 加密后的密钥的长度
		/// </summary>
		public byte EncryptedKeyLength
		{
			// This is the length stored in the protocol. The number of bytes actually read into
			// EncryptedKey is computed from it through Function.GetAesDataLength, so the two
			// values need not be equal.
			get;
			protected set;
		}
		#endregion
		#region 加密后的个人私钥
		/// <summary>
		/// 获取加密后的个人私钥
		/// </summary>
		/// <returns></returns>
		public byte[] EncryptedPrivateKey
		{
			// Written only by GetPrivateKey. On success it holds the bytes read from the reply; on
			// a failed reply it is reset to null.
			get;
			protected set;
		}
		#endregion
		#region 加密后的个人私钥长度
		/// <summary>
		///  加密后的个人私钥长度
		/// </summary>
		public ushort EncryptedPrivateKeyLength
		{
			// The stored length sent by the server. GetPrivateKey derives the number of bytes to
			// read from it with Function.GetRsaDataLength.
			get;
			protected set;
		}
		#endregion
		#region 登录的用户ID
		/// <summary>
		/// 登录的用户ID
		/// </summary>
		public long UserID
		{
			// Set only from a successful Login or QR-login reply. It keeps its previous value,
			// zero at first, until one of those succeeds.
			get;
			protected set;
		}
		#endregion
		#region 登录的用户邮箱
		/// <summary>
		///  登录的用户邮箱
		/// </summary>
		public string UserEmail
		{
			// Set on login from a UTF-8 string with a one-byte length prefix, and replaced by
			// ModifyBindingEmail when that call succeeds.
			get;
			protected set;
		}
		#endregion
		#region SetCertPassword
		/// <summary>
		/// x509证书密码是否已设置
		///true;已设置
		///false;未设置
		/// </summary>
		public bool SetCertPassword
		{
			// Read as a boolean from the login reply. A successful ModifyCertPasswrod sets it to
			// true; no code here sets it back to false.
			get;
			protected set;
		}
		#endregion
		#region CanSendNotification
		/// <summary>
		///  是否有权限发异常信息
		///</summary>
		public bool CanSendNotification
		{
			// Read as a boolean from the login reply, in the byte right after the cert-password
			// flag.
			get;
			protected set;
		}
		#endregion
		#region DomainID
		/// <summary>
		/// 用户所属于的域ID
		/// </summary>
		public long DomainID
		{
			// Read as an Int64 from the login reply, between the email and the two flags.
			get;
			protected set;
		}
		#endregion
		#region public ErrorCode CreateSession( string account, out byte[] verCode )
		/// <summary>
		/// 创建会话
		/// </summary>
		/// <param name="account">账号</param>
		/// <param name="verCode">验证码</param>
		/// <returns>创建结果</returns>
		public ErrorCode CreateSession( string account, out byte[] verCode )
		{
			// The account is sent as UTF-8 with a one-byte length prefix, so it must encode to at
			// most 255 bytes. A longer value would have its prefix wrapped by the byte cast.
			byte[] data = Encoding.UTF8.GetBytes( account );
			byte[] img = null;

			// The declared size is the prefix byte plus the account bytes. For example, "abc"
			// gives 3 + 1 = 4, which is exactly what the writer below emits.
			ErrorCode result = this.SendCommand( CommandCode.CreateSessionArg,
				data.Length + 1,
				delegate( EncryptionStream stream )
				{
					// Like the other pre-login commands here (CheckVerCode, Login, VerEMail,
					// GetHint, the QR calls), this one writes to stream.BaseStream rather than to
					// the EncryptionStream itself.
					stream.BaseStream.WriteByte( (byte)data.Length );
					stream.BaseStream.Write( data, 0, data.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );

						// Reply layout: a fixed 32-byte session ID, then a ushort image length,
						// then that many image bytes. The session flag is set before the image is
						// read.
						this.m_SessionID = br.ReadBytes( 32 );
						this.IsSessionCreated = true;
						ushort length = br.ReadUInt16();
						// A zero length means the reply carries no image, so verCode stays null
						// even though the call succeeded.
						if ( length != 0 )
						{
							img = br.ReadBytes( length );
						}
					}
				} );
			// The out value is copied from the captured local after SendCommand returns. Any reply
			// other than Success therefore leaves verCode null.
			verCode = img;
			return result;
		}
		#endregion
		#region public ErrorCode GetVerCode( out byte[] verImage )
		/// <summary>
		/// 获取验证码
		/// </summary>
		/// <param name="verImage">验证码</param>
		/// <returns>获取结果</returns>
		public ErrorCode GetVerCode( out byte[] verImage )
		{
			byte[] img = null;

			// The request has no payload (size 0, no writer). Only the reply is parsed.
			ErrorCode result = this.SendCommand( CommandCode.GetVerCodeArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );

						// The image length is preceded by two bytes consumed through Receive and
						// then a ushort read through the BinaryReader. Both read from the same
						// BaseStream, so this order must be kept.
						byte[] skippedBytes = new byte[2];
						this.Receive( stream.BaseStream, skippedBytes );
						ushort type = br.ReadUInt16();
						ushort length = br.ReadUInt16();
						// With a zero length, verImage is returned as null alongside a Success
						// code.
						if ( length != 0 )
						{
							img = br.ReadBytes( length );
						}
					}
				} );
			verImage = img;
			return result;
		}
		#endregion
		#region public ErrorCode CheckVerCode( string verCode )
		/// <summary>
		/// 检查验证码
		/// </summary>
		/// <param name="verCode">验证码</param>
		/// <returns>检查结果</returns>
		public ErrorCode CheckVerCode( string verCode )
		{
			// The code is sent as UTF-8 behind a one-byte length, so it is limited to 255 encoded
			// bytes.
			byte[] data = Encoding.UTF8.GetBytes( verCode );

			// No reader delegate is passed, so the only result is the ErrorCode.
			ErrorCode result = this.SendCommand( CommandCode.CheckVerCodeArg,
				data.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)data.Length );
					stream.BaseStream.Write( data, 0, data.Length );
				}, null );

			return result;
		}
		#endregion
		#region public ErrorCode Login( string pwdMD5, string verCode, ClientType type, string deviceID, bool force )
		/// <summary>
		/// 登陆
		/// </summary>
		/// <param name="pwdMD5">密码的MD5</param>
		/// <param name="verCode">验证码</param>
		/// <param name="type">终端类型</param>
		/// <param name="deviceID">设备ID</param>
		/// <param name="force">强制登录</param>
		/// <returns>登录结果</returns>
		public ErrorCode Login( string pwdMD5, string verCode, ClientType type
			, string deviceID, bool force )
		{
			// Each of the three strings is sent with a one-byte length prefix, so each must encode
			// to at most 255 bytes.
			byte[] pwdData = Encoding.UTF8.GetBytes( pwdMD5 );
			byte[] verData = Encoding.UTF8.GetBytes( verCode );
			byte[] devData = Encoding.UTF8.GetBytes( deviceID );

			// The codec is rebuilt from the password MD5 before SendCommand runs. That codec is
			// the one AesCodec exposes while this request and its reply are handled, and it stays
			// in place if the login fails.
			this.m_AesCodec = new AesCodec( pwdMD5 );

			// A fresh random key is made from a new GUID's bytes, converted to hex text and then
			// to UTF-8. It goes out in the payload and becomes the codec's key once the login
			// succeeds.
			string newKey = GPCommon.Function.BytesToHex( System.Guid.NewGuid().ToByteArray() );
			byte[] newKeyData = Encoding.UTF8.GetBytes( newKey );

			// The size is the four variable fields plus 6 fixed bytes: four length prefixes, the
			// client type and the force flag. For example, 32 password bytes, 32 key bytes, a
			// 4-byte code and a 10-byte device ID give 32 + 32 + 4 + 10 + 6 = 84.
			ErrorCode result = this.SendCommand( CommandCode.LoginArg,
				pwdData.Length + newKeyData.Length + verData.Length + devData.Length + 6,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)pwdData.Length );
					stream.BaseStream.Write( pwdData, 0, pwdData.Length );
					stream.BaseStream.WriteByte( (byte)newKeyData.Length );
					stream.BaseStream.Write( newKeyData, 0, newKeyData.Length );

					// Client type and force are written as single bytes. Convert.ToByte maps false
					// to 0 and true to 1.
					stream.BaseStream.WriteByte( (byte)type );
					stream.BaseStream.WriteByte( (byte)devData.Length );
					stream.BaseStream.Write( devData, 0, devData.Length );
					stream.BaseStream.WriteByte( (byte)verData.Length );
					stream.BaseStream.Write( verData, 0, verData.Length );
					stream.BaseStream.WriteByte( Convert.ToByte( force ) );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );

						// Reply layout: Int64 user ID, key length byte, key bytes, email with a
						// byte prefix, Int64 domain ID, then two boolean bytes. Every property
						// assignment depends on this exact order.
						this.UserID = br.ReadInt64();
						this.EncryptedKeyLength = br.ReadByte();
						// The byte count read is GetAesDataLength of the stored length, not the
						// stored length itself. That is why both values are kept.
						this.EncryptedKey = br.ReadBytes( (int)GPCommon.Function.GetAesDataLength( this.EncryptedKeyLength ) );

						// The inner ReadByte runs first and supplies the count for ReadBytes, so
						// the prefix is consumed before the email bytes.
						this.UserEmail = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
						this.DomainID = br.ReadInt64();
						this.SetCertPassword = br.ReadBoolean();
						this.CanSendNotification = br.ReadBoolean();

						// After a successful reply the codec switches to the random key sent in
						// the request. From then on AesCodec exposes this key instead of the one
						// built from the password.
						this.m_AesCodec = new AesCodec( newKey );

						this.IsLogged = true;

						// The keep-alive starts only after IsLogged is true and only on success. A
						// failed login leaves both untouched.
						this.StartKeepAlive();
					}
				} );

			return result;
		}
		#endregion
		#region 获取用户个人私钥信息
		/// <summary>
		/// 获取用户个人私钥
		/// </summary>
		/// <param name="privateKey">加密后的个人私钥</param>
		/// <param name="privateKeyLength">加密后的个人私钥的长度</param>
		/// <returns>返回值个人私钥是AES加密的，AES密钥为密码的MD5</returns>
		public ErrorCode GetPrivateKey( out byte[] privateKey, out ushort privateKeyLength )
		{
			// Unlike the pre-login calls, this reader wraps the EncryptionStream itself rather
			// than its BaseStream.
			ErrorCode result = this.SendCommand( CommandCode.GetPrivateKeyArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );

						// A ushort stored length comes first. The number of key bytes that follow
						// is computed from it with Function.GetRsaDataLength.
						this.EncryptedPrivateKeyLength = br.ReadUInt16();
						this.EncryptedPrivateKey = br.ReadBytes( GPCommon.Function.GetRsaDataLength( this.EncryptedPrivateKeyLength ) );
					}
					else
					{
						// A failed reply clears the cached properties, so a previously fetched
						// private key does not survive a failed refresh.
						this.EncryptedPrivateKey = null;
						this.EncryptedPrivateKeyLength = 0;
					}
				} );

			// The outs mirror the properties after the call, so callers see the same values
			// whichever way they read them.
			privateKey = this.EncryptedPrivateKey;
			privateKeyLength = this.EncryptedPrivateKeyLength;

			return result;
		}
		#endregion
		#region 获取数据服务器类型列表
		/// <summary>
		/// 获取数据服务器类型列表
		/// </summary>
		/// <param name="typeList">服务器类型列表</param>
		/// <returns>获取结果</returns>
		public ErrorCode GetServerTypeList( out DataServerTypeInfo[] typeList )
		{
			// The list stays null unless the reply is Success. A Success with a count of zero
			// yields an empty array rather than null.
			DataServerTypeInfo[] list = null;
			ErrorCode result = this.SendCommand( CommandCode.GetServerTypeListArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The Int64 count is checked against the reply length before the array is
						// allocated. A negative or oversized count throws InvalidDataException out
						// of the reader instead of allocating.
						long count = CheckLength( br.ReadInt64(), stream );
						list = new DataServerTypeInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							DataServerTypeInfo info = new DataServerTypeInfo();
							info.TypeID = br.ReadInt64();
							// Entry layout: Int64 type ID, name with a byte prefix, two
							// single-byte flags (nonzero means true), an address count byte, then
							// the addresses.
							info.TypeName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.IsFreeVerification = Convert.ToBoolean( br.ReadByte() );
							info.IsPublic = Convert.ToBoolean( br.ReadByte() );
							// The address count is a single byte, so each type lists at most 255
							// addresses. It is not passed through CheckLength.
							int addrCount = br.ReadByte();
							info.AddressList = new ServerAddress[addrCount];

							for ( int j = 0; j < addrCount; j++ )
							{
								ServerAddress address = new ServerAddress();
								int addrLength = br.ReadByte();
								// Each address is a host string behind a one-byte length, followed
								// by a ushort port.
								address.HostAddress = Encoding.UTF8.GetString( br.ReadBytes( addrLength ) );
								address.Port = br.ReadUInt16();
								info.AddressList[j] = address;
							}

							list[i] = info;
						}
					}
				} );

			typeList = list;
			return result;
		}
		#endregion
		#region 获取验证邮箱的验证码
		/// <summary>
		///  获取验证邮箱的验证码
		/// </summary>
		/// <param name="email">要验证的邮箱</param>
		/// <param name="verImage">服务器生成的验证码图片</param>
		/// <returns>成功：ErrorCode.Success；否则返回错误代码</returns>
		public ErrorCode VerEMail( string email, out byte[] verImage )
		{
			// The reply is parsed exactly like CreateSession's: a successful call also replaces
			// the stored session ID and sets IsSessionCreated.
			byte[] emailData = Encoding.UTF8.GetBytes( email );
			byte[] img = null;

			ErrorCode result = this.SendCommand( CommandCode.VerEMailArg, emailData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)emailData.Length );
					stream.BaseStream.Write( emailData, 0, emailData.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );

						// Session ID first (32 bytes), then the ushort image length. A zero length
						// leaves verImage null.
						this.m_SessionID = br.ReadBytes( 32 );
						this.IsSessionCreated = true;
						ushort length = br.ReadUInt16();
						if ( length != 0 )
						{
							img = br.ReadBytes( length );
						}
					}
				} );
			verImage = img;
			return result;
		}
		#endregion
		#region 注册
		/// <summary>
		/// 注册
		/// </summary>
		/// <param name="email">邮箱</param>
		/// <param name="emailVerCode">邮箱验证码</param>
		/// <param name="pwd">密码MD5</param>
		/// <param name="hint">提示信息</param>
		/// <param name="encryptionKeyLength">加密密钥长度</param>
		/// <param name="encryptionKey">加密密钥</param>
		/// <param name="encryptionPrivateKeyLength">加密的私钥长度</param>
		/// <param name="encryptionPrivateKey">加密的私钥</param>
		/// <param name="verCode">验证码的值</param>
		/// <param name="activationCode">激活码</param>
		/// <param name="transactionID">事务ID</param>
		/// <param name="userID">返回用户ID</param>
		/// <returns>成功：ErrorCode.Success；否则返回错误代码</returns>
		public ErrorCode Register( string email, string emailVerCode, string pwd, string hint, byte encryptionKeyLength, byte[] encryptionKey, ushort encryptionPrivateKeyLength, byte[] encryptionPrivateKey, string verCode, string activationCode, Int64 transactionID, out long userID )
		{
			// Every string goes out behind a one-byte length, so each must encode to at most 255
			// bytes. encryptionKey and encryptionPrivateKey must not be null, because their Length
			// is used in the size.
			byte[] emailData = Encoding.UTF8.GetBytes( email );
			byte[] evcData = Encoding.UTF8.GetBytes( emailVerCode );
			byte[] pwdData = Encoding.UTF8.GetBytes( pwd );
			byte[] hintData = Encoding.UTF8.GetBytes( hint );
			byte[] vcData = Encoding.UTF8.GetBytes( verCode );
			byte[] actCode = Encoding.UTF8.GetBytes( activationCode );
			long regId = 0;

			// The fixed 17 bytes are six one-byte string prefixes, the key length byte, the
			// two-byte private-key length and the eight-byte transaction ID. Together with the
			// variable parts this matches the writer byte for byte.
			ErrorCode result = this.SendCommand( CommandCode.RegisterArg,
				emailData.Length + evcData.Length + pwdData.Length + hintData.Length + encryptionKey.Length + encryptionPrivateKey.Length + vcData.Length + actCode.Length + 1 + 2 + 1 + 2 + 2 + 1 + 8,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)emailData.Length );
					stream.Write( emailData, 0, emailData.Length );
					stream.WriteByte( (byte)evcData.Length );
					stream.Write( evcData, 0, evcData.Length );

					stream.WriteByte( (byte)pwdData.Length );
					stream.Write( pwdData, 0, pwdData.Length );
					stream.WriteByte( (byte)hintData.Length );
					stream.Write( hintData, 0, hintData.Length );
					// The length byte and the ushort below are the caller's values. The declared
					// size counts the arrays' actual lengths, which is what gets written.
					stream.WriteByte( encryptionKeyLength );
					stream.Write( encryptionKey, 0, encryptionKey.Length );
					// BitConverter.GetBytes on a ushort yields exactly two bytes in host byte
					// order. The fixed count of 2 relies on the parameter staying a ushort.
					stream.Write( BitConverter.GetBytes( encryptionPrivateKeyLength ), 0, 2 );
					stream.Write( encryptionPrivateKey, 0, encryptionPrivateKey.Length );

					stream.WriteByte( (byte)vcData.Length );
					stream.Write( vcData, 0, vcData.Length );
					stream.WriteByte( (byte)actCode.Length );
					stream.Write( actCode, 0, actCode.Length );
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The new user ID is read as eight raw bytes through Receive and converted
						// with BitConverter in host byte order. userID stays 0 on failure.
						byte[] userIdBuffer = new byte[8];
						this.Receive( stream, userIdBuffer );
						regId = BitConverter.ToInt64( userIdBuffer, 0 );
					}
				} );

			userID = regId;
			return result;
		}
		#endregion
		#region 修改密码
		/// <summary>
		/// 变更密码
		/// </summary>
		/// <param name="pwdMd5">当前密码的md5</param>
		/// <param name="npwdMd5">新密码的md5</param>
		/// <param name="hint">提示信息</param>
		/// <param name="encryptionKey">加密密钥</param>
		/// <param name="encryptionKeyLength">加密密钥长度</param>
		/// <returns>成功：Errcode.Success</returns>
		public ErrorCode ChangePassword( string pwdMd5, string npwdMd5, string hint, byte[] encryptionKey, byte encryptionKeyLength )
		{
			// Each string is sent with a one-byte prefix, and encryptionKey is written as given
			// after its caller-supplied length byte.
			byte[] pwdData = Encoding.UTF8.GetBytes( pwdMd5 );
			byte[] npwdData = Encoding.UTF8.GetBytes( npwdMd5 );
			byte[] hintData = Encoding.UTF8.GetBytes( hint );

			ErrorCode result = this.SendCommand( CommandCode.ChangePasswordArg,
				pwdData.Length + npwdMd5.Length + hintData.Length + encryptionKey.Length + 4,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)pwdData.Length );
					stream.Write( pwdData, 0, pwdData.Length );
					stream.WriteByte( (byte)npwdData.Length );
					stream.Write( npwdData, 0, npwdData.Length );

					stream.WriteByte( (byte)hintData.Length );
					stream.Write( hintData, 0, hintData.Length );
					stream.WriteByte( encryptionKeyLength );
					stream.Write( encryptionKey, 0, encryptionKey.Length );
				}, null );

			// The cached EncryptedKey and EncryptedKeyLength are replaced only when the server
			// reports Success, so a failed change leaves the login-time values in place.
			if ( result == ErrorCode.Success )
			{
				this.EncryptedKey = encryptionKey;
				this.EncryptedKeyLength = encryptionKeyLength;
			}

			return result;
		}
		#endregion
		#region 获取密码提示
		/// <summary>
		/// 返回密码提示
		/// </summary>
		/// <param name="account">用户邮箱或域名</param>
		/// <returns>成功：ErrorCode.Success;否则返回错误代码</returns>
		public ErrorCode GetHint( string account )
		{
			// The account string is sent behind a one-byte length. The call returns only the
			// server's code.
			byte[] accountData = Encoding.UTF8.GetBytes( account );

			ErrorCode result = this.SendCommand( CommandCode.GetHintArg,
				accountData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)accountData.Length );
					stream.BaseStream.Write( accountData, 0, accountData.Length );
				}, null );

			return result;
		}
		#endregion
		#region 创建事务
		/// <summary>
		/// 创建事务
		/// </summary>
		/// <param name="sum">操作的文件总数</param>
		/// <param name="transactionID">事务ID</param>
		/// <returns>成功：ErrorCode.Success；否则返回失败之</returns>
		public ErrorCode CreateTransaction( long sum, out long transactionID )
		{
			// The 8-byte payload is the file count. The 8-byte reply is the transaction ID, and
			// transactionID stays 0 unless the reply is Success.
			long handle = 0;

			ErrorCode result = this.SendCommand( CommandCode.CreateTransactionArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( sum ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						byte[] buffer = new byte[8];
						this.Receive( stream, buffer );
						handle = BitConverter.ToInt64( buffer, 0 );
					}
				} );

			transactionID = handle;
			return result;
		}
		#endregion
		#region 取消事务
		/// <summary>
		/// 取消事务
		/// </summary>
		/// <param name="transactionID">事务ID</param>
		/// <returns>成功：ErrorCode.Success;否则返回错误代码</returns>
		public ErrorCode RevokeTransaction( long transactionID )
		{
			// The payload is just the eight-byte transaction ID in host byte order.
			ErrorCode result = this.SendCommand( CommandCode.RevokeTransactionArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 提交事务
		/// <summary>
		/// 提交事务
		/// </summary>
		/// <param name="transactionID">事务ID</param>
		/// <param name="completed">操作完成的数量</param>
		/// <param name="unfinished">未完成的数量</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode SubmitTransaction( long transactionID, out long completed, out long unfinished )
		{
			long completedCount = 0;
			long unfinishedCount = 0;

			// The request carries the transaction ID. On success the reply carries two counts.
			ErrorCode result = this.SendCommand( CommandCode.SubmitTransactionArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The 16-byte reply is split at offset 8. For example, bytes decoding to 5
						// and 2 give completed = 5 and unfinished = 2. Both stay 0 on failure.
						byte[] buffer = new byte[16];
						this.Receive( stream, buffer );
						completedCount = BitConverter.ToInt64( buffer, 0 );
						unfinishedCount = BitConverter.ToInt64( buffer, 8 );
					}
				} );

			completed = completedCount;
			unfinished = unfinishedCount;
			return result;
		}
		#endregion
		#region 更改数据服务器信息
		/// <summary>
		/// 更改数据服务器信息
		/// </summary>
		/// <param name="serverID">服务器ID</param>
		/// <param name="dataLength">加密后数据的长度</param>
		/// <param name="encryptedData">加密后的数据(AES加密://数据服务器所属域的公钥//)</param>
		/// <returns>成功：ErrorCode.Success;否则返回错误代码</returns>
		public ErrorCode ModifyDataServerInfo( long serverID, long dataLength, byte[] encryptedData )
		{
			// The size is the two eight-byte fields plus the data. dataLength is a long here and
			// goes out as eight bytes, separately from encryptedData.Length.
			ErrorCode result = this.SendCommand( CommandCode.ModifyDataServerInfoArg,
				encryptedData.Length + 16,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( serverID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( dataLength ), 0, 8 );
					stream.Write( encryptedData, 0, encryptedData.Length );
				}, null );

			return result;
		}
		#endregion
		#region 创建数据迁移信息
		/// <summary>
		/// 创建数据迁移信息
		/// </summary>
		/// <param name="originalServerID">源服务器ID</param>
		/// <param name="targetServerID">目标服务器ID</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode CreateDataMigrationInfo( long originalServerID, long targetServerID )
		{
			// Two eight-byte server IDs, source first. The call returns only the result code.
			ErrorCode result = this.SendCommand( CommandCode.CreateDataMigrationInfoArg,
				16,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( originalServerID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( targetServerID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 获取数据服务器信息列表
		/// <summary>
		/// 获取数据服务器信息列表
		/// </summary>
		/// <param name="serverList">服务器信息列表</param>
		/// <returns>获取结果</returns>
		public ErrorCode GetDataServerInfoList( out EncryptedServerInfo[] serverList )
		{
			// Entry layout: three Int64 IDs, a uint creation time, a ushort stored length, then
			// GetAesDataLength of that length in bytes.
			EncryptedServerInfo[] list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetDataServerInfoListArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is bounded by CheckLength, so a malformed count throws before
						// new EncryptedServerInfo[count] runs.
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedServerInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedServerInfo info = new EncryptedServerInfo();
							info.ServerID = br.ReadInt64();
							info.NewServerID = br.ReadInt64();
							info.ServerTypeID = br.ReadInt64();
							uint ut = br.ReadUInt32();
							// The uint counts whole seconds since the Unix epoch in UTC. For
							// example, ut = 90 adds 90 × 10,000,000 = 900,000,000 ticks, which is
							// 90 seconds after the epoch. The result is then shifted to local
							// time.
							DateTime creationTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddTicks(ut*TimeSpan.TicksPerSecond);
							info.CreationTime = creationTime.ToLocalTime();
							info.EncryptedDataLength = br.ReadUInt16();
							// EncryptedDataLength keeps the stored value, while the array holds
							// the derived number of bytes.
							info.EncryptedData = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedDataLength ) );

							list[i] = info;
						}
					}
				} );

			serverList = list;
			return result;
		}
		#endregion
		#region 创建文件信息
		/// <summary>
		/// 创建文件信息
		/// </summary>
		/// <param name="nameSpace">存储空间名称,如果为null或为""则为"default"</param>
		/// <param name="folderID">文件夹ID</param>
		/// <param name="fileNameLength">文件名的长度</param>
		/// <param name="encryptedFileName">加密的文件名称</param>
		/// <param name="dataLength">加密数据的长度</param>
		/// <param name="encryptedData">加密的数据</param>
		/// <param name="transaction">创建上传文件的事务ID</param>
		/// <param name="fileID">文件ID</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode CreateFileInfo( string nameSpace, long folderID, byte fileNameLength, byte[] encryptedFileName, ushort dataLength, byte[] encryptedData, long transaction, out long fileID )
		{
			// The namespace is encoded with UTF-8 and sent behind a one-byte length. Both
			// encrypted arrays must be non-null, because their lengths are part of the size.
			long id = 0;
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			// The fixed parts are the namespace prefix 1, folder ID 8, name length 1, data length
			// 2 and transaction 8. For example, "default" (7 bytes) with a 16-byte name and a
			// 32-byte data block gives 7 + 1 + 8 + 1 + 16 + 2 + 32 + 8 = 75.
			ErrorCode result = this.SendCommand( CommandCode.CreateFileInfoArg,
				nsData.Length + 1 + 8 + 1 + encryptedFileName.Length + 2 + encryptedData.Length + 8,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( folderID ), 0, 8 );
					// fileNameLength and dataLength are the caller's stored lengths. The arrays
					// are written in full whatever those values say.
					stream.WriteByte( fileNameLength );
					stream.Write( encryptedFileName, 0, encryptedFileName.Length );
					stream.Write( BitConverter.GetBytes( dataLength ), 0, 2 );
					stream.Write( encryptedData, 0, encryptedData.Length );
					stream.Write( BitConverter.GetBytes( transaction ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The new file ID arrives as eight raw bytes. fileID stays 0 if the reply
						// is not Success.
						byte[] fid = new byte[8];
						this.Receive( stream, fid );
						id = BitConverter.ToInt64( fid, 0 );
					}
				} );

			fileID = id;
			return result;
		}
		#endregion
		#region 删除文件信息
		/// <summary>
		/// 删除文件信息
		/// </summary>
		/// <param name="nameSpace">存储空间名称,如果为null或为""则为"default"</param>
		/// <param name="fileID">要删除的文件ID</param>
		/// <param name="transaction">创建上传文件的事务ID</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode DeleteFileInfo( string nameSpace, long fileID, long transaction )
		{
			// The payload is the namespace with a byte prefix, then the file ID and the
			// transaction ID, eight bytes each.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.DeleteFileInfoArg,
				nsData.Length + 1 + 8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( transaction ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 获取文件列表
		/// <summary>
		/// 获取文件列表
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="folderID">文件夹ID</param>
		/// <param name="sub">是否获取文件清单</param>
		/// <param name="fileList">文件列表</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode GetFileInfoList( string nameSpace, long folderID, bool sub, out EncryptedFileInfo[] fileList )
		{
			// When sub is true, it is sent as the byte 1 after the folder ID.
			EncryptedFileInfo[] list = null;
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.GetFileInfoListArg,
				nsData.Length + 1 + 8 + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( folderID ), 0, 8 );
					stream.WriteByte( Convert.ToByte( sub ) );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The reply's Int64 count is checked against the stream length before the
						// array is created.
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedFileInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedFileInfo info = new EncryptedFileInfo();

							info.FileID = br.ReadInt64();
							// Creation times arrive as a uint and are converted by
							// Function.UtcToLocalDateTime.
							info.CreationTime = Function.UtcToLocalDateTime( br.ReadUInt32() );
							info.FolderID = br.ReadInt64();
							int nameLength = (int)br.ReadByte();
							info.EncryptedFileNameLength = (byte)nameLength;
							// nameLength is reused: it first holds the stored length (kept in
							// EncryptedFileNameLength), then the derived byte count passed to
							// ReadBytes.
							nameLength = Function.GetAesDataLength( nameLength );
							info.EncryptedFileName = br.ReadBytes( nameLength );
							ushort dataLength = br.ReadUInt16();
							info.EncryptedDataLength = dataLength;
							// dataLength is reused in the same way. The stored ushort goes into
							// the info, and the derived value decides how many bytes are read.
							dataLength = Function.GetAesDataLength( dataLength );
							info.EncryptedData = br.ReadBytes( dataLength );
							list[i] = info;
						}
					}
				} );

			fileList = list;
			return result;
		}
		#endregion
		#region 重命名文件
		/// <summary>
		/// 重命名文件
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="encryptedFileNameLength">加密的文件名的长度</param>
		/// <param name="encryptedFileName">加密的文件名</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode RenameFile( string nameSpace, long fileID, byte encryptedFileNameLength, byte[] encryptedFileName )
		{
			// The payload is the namespace prefix and bytes, the eight-byte file ID, the caller's
			// name length byte and the full encrypted name.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.RenameFileArg,
				nsData.Length + 1 + 8 + 1 + encryptedFileName.Length,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.WriteByte( encryptedFileNameLength );
					stream.Write( encryptedFileName, 0, encryptedFileName.Length );
				}, null );

			return result;
		}
		#endregion
		#region 移动文件
		/// <summary>
		/// 移动文件
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="newFolderID">要移动到的新的文件夹ID</param>
		/// <param name="fileNameLength">文件名长度</param>
		/// <param name="encryptedNewFileName">加密的文件名</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode MoveFile( string nameSpace, long fileID, long newFolderID, byte fileNameLength, byte[] encryptedNewFileName )
		{
			// The constant 8 + 8 + 2 covers the two IDs plus the two one-byte fields, the
			// namespace prefix and fileNameLength.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.MoveFileArg,
				nsData.Length + encryptedNewFileName.Length + 8 + 8 + 2,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( newFolderID ), 0, 8 );
					stream.WriteByte( fileNameLength );
					stream.Write( encryptedNewFileName, 0, encryptedNewFileName.Length );
				}, null );

			return result;
		}
		#endregion
		#region 创建文件夹
		/// <summary>
		/// 创建文件夹
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="parentFolderID">父文件夹ID</param>
		/// <param name="folderNameLength">文件夹长度</param>
		/// <param name="encryptedFolderName">加密的加密的文件名</param>
		/// <param name="folderID">文件ID</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode CreateFolderInfo( string nameSpace, long parentFolderID, byte folderNameLength, byte[] encryptedFolderName, out long folderID )
		{
			// Same layout as RenameFile, but with the parent folder ID. On success the reply is
			// the new folder's eight-byte ID.
			long id = 0;
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.CreateFolderInfoArg,
				nsData.Length + 1 + 8 + 1 + encryptedFolderName.Length,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( parentFolderID ), 0, 8 );
					stream.WriteByte( folderNameLength );
					stream.Write( encryptedFolderName, 0, encryptedFolderName.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						byte[] fid = new byte[8];
						this.Receive( stream, fid );
						id = BitConverter.ToInt64( fid, 0 );
					}
				} );

			folderID = id;
			return result;
		}
		#endregion
		#region 删除文件夹信息
		/// <summary>
		/// 删除文件夹信息
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="folderID">文件夹ID</param>
		/// <param name="transactionID">创建上传文件的事务ID</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode DeleteFolderInfo( string nameSpace, long folderID, long transactionID )
		{
			// The payload is the namespace, then the folder ID and the transaction ID, eight bytes
			// each.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.DeleteFolderInfoArg,
				nsData.Length + 1 + 8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( folderID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 获取文件夹列表
		/// <summary>
		/// 获取文件夹列表
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="folderID">文件夹ID</param>
		/// <param name="sub">是否获取文件夹清单</param>
		/// <param name="folderList">文件夹列表</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode GetFolderInfoList( string nameSpace, long folderID, bool sub, out EncryptedFolderInfo[] folderList )
		{
			// Unlike file entries, folder entries carry no data block: ID, creation time, parent
			// ID, then the encrypted name.
			EncryptedFolderInfo[] list = null;
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.GetFolderInfoListArg,
				nsData.Length + 1 + 8 + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( folderID ), 0, 8 );
					stream.WriteByte( Convert.ToByte( sub ) );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedFolderInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedFolderInfo info = new EncryptedFolderInfo();

							info.FolderID = br.ReadInt64();
							// The time is decoded inline from seconds since the Unix epoch in UTC,
							// the same conversion GetDataServerInfoList uses.
							uint ut = br.ReadUInt32();
							DateTime creationTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddTicks(ut*TimeSpan.TicksPerSecond);
							info.CreationTime = creationTime.ToLocalTime();
							info.ParentFolderID = br.ReadInt64();
							int length = (int)br.ReadByte();
							info.EncryptedFolderNameLength = (byte)length;
							// length first holds the stored name length (kept on the info), then
							// the derived byte count actually read.
							length = Function.GetAesDataLength( length );
							info.EncryptedFolderName = br.ReadBytes( length );
							list[i] = info;
						}
					}
				} );

			folderList = list;
			return result;
		}
		#endregion
		#region 重命名文件夹
		/// <summary>
		/// 重命名文件夹
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="folderID">文件夹ID</param>
		/// <param name="encryptedFolderNameLength">加密后文件夹名称的长度</param>
		/// <param name="encryptedFolderName">加密的文件夹名称</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode RenameFolder( string nameSpace, long folderID, byte encryptedFolderNameLength, byte[] encryptedFolderName )
		{
			// The payload is the namespace with a byte prefix, the folder ID, the caller's name
			// length byte and the encrypted name.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.RenameFolderArg,
				nsData.Length + 1 + 8 + 1 + encryptedFolderName.Length,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( folderID ), 0, 8 );
					stream.WriteByte( encryptedFolderNameLength );
					stream.Write( encryptedFolderName, 0, encryptedFolderName.Length );
				}, null );

			return result;
		}
		#endregion
		#region 移动文件夹
		/// <summary>
		/// 移动文件夹
		/// </summary>
		/// <param name="nameSpace">存储空间名称</param>
		/// <param name="originalFolderID">原始文件夹ID</param>
		/// <param name="targetFolderID">目标文件夹ID</param>
		/// <param name="folderNameLength">文件夹名称的长度</param>
		/// <param name="encryptedNewFolderName">新的加密的文件夹名称</param>
		/// <returns>成功：ErrorCode.Success；失败：返回相应的错误代码</returns>
		public ErrorCode MoveFolder( string nameSpace, long originalFolderID, long targetFolderID, byte folderNameLength, byte[] encryptedNewFolderName )
		{
			// The constant 8 + 8 + 2 counts both folder IDs and the two single-byte fields, the
			// namespace prefix and folderNameLength.
			byte[] nsData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.MoveFolderArg,
				nsData.Length + encryptedNewFolderName.Length + 8 + 8 + 2,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nsData.Length );
					stream.Write( nsData, 0, nsData.Length );
					stream.Write( BitConverter.GetBytes( originalFolderID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( targetFolderID ), 0, 8 );
					stream.WriteByte( folderNameLength );
					stream.Write( encryptedNewFolderName, 0, encryptedNewFolderName.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{

					}
				} );

			return result;
		}
		#endregion
		#region 设置个人属性信息
		/// <summary>
		///  设置个人属性信息
		/// </summary>
		/// <param name="userInfo">个人属性信息</param>
		/// <returns>成功：ErrorCode.Success;失败：失败的原因</returns>
		public ErrorCode SetUserInfo( GPClient.Entity.ClientUserInfo userInfo )
		{
			// Nickname, description and email each go out behind a one-byte length, so each must
			// encode to at most 255 bytes and none may be null.
			byte[] nickData = Encoding.UTF8.GetBytes( userInfo.Nickname );
			byte[] descripData = Encoding.UTF8.GetBytes( userInfo.Description );
			byte[] emailData = Encoding.UTF8.GetBytes( userInfo.EMail );

			ErrorCode result = this.SendCommand( CommandCode.SetUserInfoArg,
				nickData.Length + 1 + descripData.Length + 1 + 1 + 1 + emailData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)nickData.Length );
					stream.Write( nickData, 0, nickData.Length );
					stream.WriteByte( (byte)descripData.Length );
					stream.Write( descripData, 0, descripData.Length );
					// Gender is written as a single byte and Age as a raw byte, between the
					// description and the email.
					stream.WriteByte( (byte)userInfo.Gender );
					stream.WriteByte( userInfo.Age );
					stream.WriteByte( (byte)emailData.Length );
					stream.Write( emailData, 0, emailData.Length );
				}, null );

			return result;
		}
		#endregion
		#region 获取个人属性信息
		/// <summary>
		///  获取个人属性信息
		/// </summary>
		/// <param name="userID">要获取的用户ID</param>
		/// <param name="userInfo">返回的个人属性信息</param>
		/// <returns>成功：ErrorCode.Success,失败：操作结果</returns>
		public ErrorCode GetUserInfo( long userID, out GPClient.Entity.ClientUserInfo userInfo )
		{
			// info stays null unless the reply is Success. The reply mirrors SetUserInfo's order:
			// nickname, description, gender, age, email.
			Entity.ClientUserInfo info = null;

			ErrorCode result = this.SendCommand( CommandCode.GetUserInfoArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						info = new Entity.ClientUserInfo();

						int length = (int)br.ReadByte();
						info.Nickname = Encoding.UTF8.GetString( br.ReadBytes( length ) );
						int descripLength = (int)br.ReadByte();
						info.Description = Encoding.UTF8.GetString( br.ReadBytes( descripLength ) );
						info.Gender = (Gender)br.ReadByte();
						info.Age = br.ReadByte();
						int emailLength = (int)br.ReadByte();
						info.EMail = Encoding.UTF8.GetString( br.ReadBytes( emailLength ) );
					}
				} );

			userInfo = info;
			return result;
		}
		#endregion
		#region 设置个人头像
		/// <summary>
		///  设置个人头像
		/// </summary>
		/// <param name="headPortrait">头像</param>
		/// <returns>成功：ErrorCode.Success;失败：操作结果</returns>
		public ErrorCode SetHeadPortrait( byte[] headPortrait )
		{
			// The image goes out behind a four-byte int length. The declared size is that prefix
			// plus the image bytes.
			ErrorCode result = this.SendCommand( CommandCode.SetHeadPortraitArg,
				headPortrait.Length + 4,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( headPortrait.Length ), 0, 4 );
					stream.Write( headPortrait, 0, headPortrait.Length );
				}, null );

			return result;
		}
		#endregion
		#region 获取个人头像
		/// <summary>
		///  获取个人头像
		/// </summary>
		/// <param name="userID">获取的用户ID;0表示获取自己的头像</param>
		/// <param name="type">获取预览类型</param>
		/// <param name="headPortrait">返回个人头像</param>
		/// <returns>成功：ErrorCode.Success;失败：操作结果</returns>
		public ErrorCode GetHeadPortrait( long userID, PreviewType type, out byte[] headPortrait )
		{
			// Nine bytes: the eight-byte user ID and the preview type byte.
			byte[] data = null;

			ErrorCode result = this.SendCommand( CommandCode.GetHeadPortraitArg,
				9,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.WriteByte( (byte)type );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The Int32 image length is checked against the reply stream before
						// ReadBytes, so a negative or oversized value throws InvalidDataException.
						int length = CheckLength( br.ReadInt32(), stream );
						data = br.ReadBytes( length );
					}
				} );

			headPortrait = data;
			return result;
		}
		#endregion
		#region 获取指定用户的头像
		/// <summary>
		/// 获取指定用户的头像
		/// </summary>
		/// <param name="type">获取预览类型</param>
		/// <param name="headPortrait">返回个人头像</param>
		/// <returns>成功：ErrorCode.Success;失败：操作结果</returns>
		public ErrorCode GetHeadPortrait( PreviewType type, out byte[] headPortrait )
		{
			// Passes 0 as the user ID, which the parameter documentation defines as the caller's
			// own portrait.
			return this.GetHeadPortrait( 0, type, out headPortrait );
		}
		#endregion
		#region 获取个人头像更改时间
		/// <summary>
		/// 获取个人头像更改时间
		/// </summary>
		/// <param name="userID">获取的用户ID;0表示获取自己的头像更改时间</param>
		/// <param name="dateTime">返回的更改时间</param>
		/// <returns>成功：ErrorCode.Success;失败：操作结果</returns>
		public ErrorCode GetHeadPortraitChangeTime( long userID, out DateTime dateTime )
		{
			// dt stays DateTime.MinValue unless the reply is Success and its uint time is
			// converted.
			DateTime dt = DateTime.MinValue;

			ErrorCode result = this.SendCommand( CommandCode.GetHeadPortraitChangeTimeArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );

						dt = Function.UtcToLocalDateTime( br.ReadUInt32() );
					}
				} );

			dateTime = dt;
			return result;
		}
		#endregion
		#region 获取指定用户的头像更改时间
		/// <summary>
		/// 获取指定用户的头像更改时间
		/// </summary>
		/// <param name="dateTime">返回的更改时间</param>
		/// <returns>成功：ErrorCode.Success;失败：操作结果</returns>
		public ErrorCode GetHeadPortraitChangeTime( out DateTime dateTime )
		{
			// Passes 0 as the user ID, which asks for the caller's own change time.
			return this.GetHeadPortraitChangeTime( 0, out dateTime );
		}
		#endregion
		#region 创建数据迁移
		/// <summary>
		/// 创建数据迁移
		/// </summary>
		/// <returns></returns>
		public ErrorCode CreateDataMigration()
		{
			// Sends the command with an empty payload. The result code is the only thing returned.
			ErrorCode result = this.SendCommand( CommandCode.CreateDataMigrationArg,
				0,
				delegate( EncryptionStream stream )
				{
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
					}
				} );

			return result;
		}
		#endregion
		#region 数据迁移
		/// <summary>
		/// 数据迁移
		/// </summary>
		/// <returns></returns>
		public ErrorCode MigrateData()
		{
			// Sends an empty payload and returns only the server's code.
			ErrorCode result = this.SendCommand( CommandCode.MigrateDataArg,
				0,
				delegate( EncryptionStream stream )
				{
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
					}
				} );

			return result;
		}
		#endregion
		#region 获取数据迁移进度
		/// <summary>
		/// 获取数据迁移进度
		/// </summary>
		/// <returns></returns>
		public ErrorCode GetMigrationProgress()
		{
			// Sends an empty payload. The caller gets only the result code.
			ErrorCode result = this.SendCommand( CommandCode.GetMigrationProgressArg,
				0,
				delegate( EncryptionStream stream )
				{
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
					}
				} );

			return result;
		}

		/// <summary>
		/// 撤消数据迁移
		/// </summary>
		/// <returns></returns>
		public ErrorCode RevokeMigration()
		{
			// Sends an empty payload and returns only the result code.
			ErrorCode result = this.SendCommand( CommandCode.RevokeMigrationArg,
				0,
				delegate( EncryptionStream stream )
				{
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
					}
				} );

			return result;
		}
		#endregion
		#region 获取系统消息
		/// <summary>
		///  获取系统消息
		/// </summary>
		/// <param name="startTime">起始查询消息的时间</param>
		/// <param name="stopTime">停止查询消息的时间</param>
		/// <param name="startIndex">要返回的消息的起始索引</param>
		/// <param name="maxCount">要获取的最大消息数量</param>
		/// <param name="type">查询消息类型：All,Received,Read,UnRead</param>
		/// <param name="desc">是否降序：true；升序：false</param>
		/// <param name="messageList">返回的消息列表</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败的原因</returns>
		public ErrorCode GetSystemMessage( DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, bool desc, out GPClient.Message.BaseMessage[] messageList )
		{
			// list stays null on failure. On success its length equals the checked count.
			GPClient.Message.BaseMessage[] list = null;

			// 26 bytes: two four-byte times, two eight-byte values, and the type and order bytes.
			ErrorCode result = this.SendCommand( CommandCode.GetSystemMessageArg,
				4+4+8+8+1+1,
				delegate( EncryptionStream stream )
				{
					// Local times are converted with Function.LocalToUtcDateTime, and only the
					// first four bytes of the converted value are written.
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(startTime)),0,4);
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(stopTime)),0,4);
					stream.Write( BitConverter.GetBytes( startIndex ), 0, 8 );
					stream.Write( BitConverter.GetBytes( maxCount ), 0, 8 );
					stream.WriteByte( (byte)type );
					stream.WriteByte( Convert.ToByte( desc ) );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is an Int32 here, not an Int64, and is checked against the
						// reply length before allocation.
						int count = CheckLength( br.ReadInt32(), stream );
						list = new GPClient.Message.BaseMessage[count];

						for ( int i = 0; i < count; i++ )
						{
							// Each GetMessage call reads one message from the shared reader and
							// leaves it at the start of the next, so the loop depends on
							// GetMessage consuming exactly one record.
							GPClient.Message.BaseMessage message =
								Message.BaseMessage.GetMessage( br );
							list[i] = message;
						}
					}
				} );

			messageList = list;
			return result;
		}
		#endregion
		#region 获取历史系统消息
		/// <summary>
		/// 获取历史系统消息
		/// </summary>
		/// <param name="startTime">起始查询消息的时间</param>
		/// <param name="stopTime">停止查询消息的时间</param>
		/// <param name="startIndex">要返回的消息的起始索引</param>
		/// <param name="maxCount">要获取的最大消息数量</param>
		/// <param name="type">查询消息类型：All,Received,UnReceived</param>
		/// <param name="desc">是否降序：true；升序：false</param>
		/// <param name="messageList">返回的历史消息列表</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败原因</returns>
		public ErrorCode GetHistorySystemMessage( DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, bool desc, out GPClient.Message.BaseMessage[] messageList )
		{
			// Same request and reply layout as GetSystemMessage, under a different command code.
			GPClient.Message.BaseMessage[] list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetHistorySystemMessageArg,
				4+4+8+8+1+1,
				delegate( EncryptionStream stream )
				{
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(startTime)),0,4);
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(stopTime)),0,4);
					stream.Write( BitConverter.GetBytes( startIndex ), 0, 8 );
					stream.Write( BitConverter.GetBytes( maxCount ), 0, 8 );
					stream.WriteByte( (byte)type );
					stream.WriteByte( Convert.ToByte( desc ) );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						int count = CheckLength( br.ReadInt32(), stream );
						list = new GPClient.Message.BaseMessage[count];

						for ( int i = 0; i < count; i++ )
						{
							GPClient.Message.BaseMessage message =
								Message.BaseMessage.GetMessage( br );

							list[i] = message;
						}
					}
				} );

			messageList = list;
			return result;
		}
		#endregion
		#region 删除系统消息
		/// <summary>
		/// 删除系统消息
		/// </summary>
		/// <param name="startMessageID">起始消息ID</param>
		/// <param name="stopMessageID">结束消息ID</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败原因</returns>
		public ErrorCode DeleteSystemMessage( long startMessageID, long stopMessageID )
		{
			// Sends the start and stop message IDs, eight bytes each, in that order.
			ErrorCode result = this.SendCommand( CommandCode.DeleteSystemMessageArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( startMessageID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( stopMessageID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion

		#region 获取公钥服务器信息
		/// <summary>
		/// 获取公钥服务器信息
		/// </summary>
		/// <param name="serverInfo">服务器信息</param>
		/// <param name="serverPort">服务器端口</param>
		/// <returns>获取结果</returns>
		public ErrorCode GetPublicKeyServerInfo( out string serverInfo, out ushort serverPort )
		{
			// The reply is a host string behind a one-byte length, then a ushort port. info stays
			// null and port stays 0 on failure.
			string info = null;
			ushort port = 0;

			ErrorCode result = this.SendCommand( CommandCode.GetPublicKeyServerInfoArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						info = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
						port = br.ReadUInt16();
					}
				} );

			serverInfo = info;
			serverPort = port;
			return result;
		}
		#endregion

		#region 创建数据服务器
		 /// <summary>
		/// 创建数据服务器
		/// </summary>
		/// <param name="serverTypeID">服务器类型ID</param>
		/// <param name="encryptedDataLength">加密后的数据长度</param>
		/// <param name="encryptedData">加密后的数据(AES加密)</param>
		/// <param name="serverID">服务器ID</param>
		/// <returns>创建结果</returns>
		 public ErrorCode CreateDataServerInfo( long serverTypeID, ushort encryptedDataLength, byte[] encryptedData, out long serverID )
		 { 
			// A null encryptedData counts as zero bytes in the declared size. That case must go
			// with encryptedDataLength 0 so the writer skips the data.
			long id = 0;

			ErrorCode result = this.SendCommand( CommandCode.CreateDataServerInfoArg,
				(long)(10 + (encryptedData==null?0:encryptedData.Length)) ,
				delegate( EncryptionStream stream ) 
				{
					stream.Write(BitConverter.GetBytes(serverTypeID),0,8);
					stream.Write( BitConverter.GetBytes( encryptedDataLength ), 0, 2 );
					// The data is written only when the caller's stored length is nonzero. With
					// length 0 the payload is just the ten header bytes.
					if ( encryptedDataLength != 0 )
						stream.Write( encryptedData, 0, encryptedData.Length ); 
				},
				delegate( EncryptionStream stream, ErrorCode code ) 
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The new server ID is read with BinaryReader.ReadInt64 rather than
						// through Receive.
						id = br.ReadInt64();					
					}
				} );

			serverID = id;
			return result; 
		 }
		 #endregion

		#region 获取所数据服务器信息列表
		 /// <summary>
		/// 获取所有数据服务器信息列表
		/// </summary>
		/// <param name="serverList">服务器信息列表</param>
		/// <returns></returns>
		public ErrorCode GetAllDataServerList( out EncryptedServerInfo[] serverList )
		{
			// Parses the same entry layout as GetDataServerInfoList: three IDs, a
			// seconds-since-epoch time, a stored length and derived-length data.
			EncryptedServerInfo[] list = null;
			ErrorCode result = this.SendCommand( CommandCode.GetAllDataServerListArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedServerInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedServerInfo info = new EncryptedServerInfo();
							info.ServerID = br.ReadInt64();
							info.NewServerID = br.ReadInt64();
							info.ServerTypeID = br.ReadInt64();
							uint ut = br.ReadUInt32();
							DateTime creationTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddTicks(ut*TimeSpan.TicksPerSecond);
							info.CreationTime = creationTime.ToLocalTime();
							info.EncryptedDataLength = br.ReadUInt16();
							info.EncryptedData = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedDataLength ) );

							list[i] = info;
						}
					}
				} );

			serverList = list;
			return result;
		}
		#endregion

		#region 获取域列表
		/// <summary>
		///  获取域列表
		/// </summary>
		/// <param name="query">模糊查询条件</param>
		/// <param name="domainList">返回域列表</param>
		/// <returns>成功：ErrorCode.Success;失败：返回相应的错误代码</returns>
		public ErrorCode GetDomainList( string query, out GPProtocol.Entity.DomainInfo[] domainList )
		{
			// The query is sent behind a one-byte length. list stays null on failure.
			GPProtocol.Entity.DomainInfo[] list = null;
			byte[] qData = Encoding.UTF8.GetBytes( query );

			ErrorCode result = this.SendCommand( CommandCode.GetDomainListArg,
				qData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)qData.Length );
					stream.Write( qData, 0, qData.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is a single byte, so the reply holds at most 255 domains. It
						// is not run through CheckLength.
						byte count = br.ReadByte();
						list = new DomainInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							DomainInfo info = new DomainInfo();
							info.ID = br.ReadInt64();
							info.Nmae = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.Type = (DomainType)br.ReadByte();
							// Domain entries mix prefix widths: the name uses a byte length and
							// the verification text a ushort length.
							info.Verification = Encoding.UTF8.GetString( br.ReadBytes( br.ReadUInt16() ) );

							list[i] = info;
						}
					}
				} );

			domainList = list;
			return result;
		}
		#endregion

		#region 创建CERT证书
		/// <summary>
		/// 申请证书
		/// </summary>
		/// <param name="certData">证书数据</param>
		/// <param name="encryptedCertData">加密后证书的数据</param>
		/// <returns>创建结果</returns>
		public ErrorCode CreateCert( byte[] certData, out byte[] encryptedCertData )
		{
			// The certificate goes out behind a two-byte length, so it must be at most 65535
			// bytes. The cast to ushort would wrap anything longer.
			byte[] cert = null;

			ErrorCode result = this.SendCommand( CommandCode.CreateCertArg,
				2+certData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write(BitConverter.GetBytes((ushort)(certData.Length)),0,2);
					stream.Write(certData,0,certData.Length);
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// Two bytes are read and turned into a ushort with BitConverter (host byte
						// order), then that many certificate bytes follow.
						cert = br.ReadBytes(BitConverter.ToUInt16(br.ReadBytes(2),0));
					}
				} );

			encryptedCertData = cert;
			return result;
		}

		/// <summary>
		/// 导入证书
		/// </summary>
		/// <param name="encryptedCertData">加密后的证书数据</param>
		/// <param name="certPwdMD5">证书密码</param>
		/// <param name="certData">证书数据</param>
		/// <returns>操作结果</returns>
		public ErrorCode ImportCert( byte[] encryptedCertData, string certPwdMD5, out byte[] certData )
		{
			// The password MD5 goes out behind a one-byte length. The encrypted certificate goes
			// out behind a two-byte length.
			byte[] cert = null;
			byte[] pwdData = Encoding.UTF8.GetBytes( certPwdMD5 );

			// The codec is replaced by one built from certPwdMD5 before sending. Nothing here
			// restores the previous codec, whatever the result.
			this.m_AesCodec = new AesCodec( certPwdMD5 );

			ErrorCode result = this.SendCommand( CommandCode.ImportCertArg,
				2 + encryptedCertData.Length + 1 + pwdData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( (ushort)(encryptedCertData.Length) ), 0, 2 );
					stream.Write( encryptedCertData, 0, encryptedCertData.Length );
					stream.WriteByte((byte)(pwdData.Length));
					stream.Write(pwdData,0,pwdData.Length);
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The reply is parsed like CreateCert's: a two-byte length, then the
						// certificate bytes.
						cert = br.ReadBytes( BitConverter.ToUInt16( br.ReadBytes( 2 ), 0 ) );
					}
				} );

			certData = cert;
			return result;
		}

		/// <summary>
		/// 修改证书密码
		/// </summary>
		/// <param name="certPwdMD5">原证书密码</param>
		/// <param name="certNewPwdMD5">新证书密码</param>
		/// <returns>操作结果</returns>
		public ErrorCode ModifyCertPasswrod( string certPwdMD5, string certNewPwdMD5 )
		{
			// Old and new MD5 strings are each sent behind a one-byte length.
			byte[] pwdData=Encoding.UTF8.GetBytes(certPwdMD5);
			byte[] newPwdData=Encoding.UTF8.GetBytes(certNewPwdMD5);

			ErrorCode result = this.SendCommand( CommandCode.ModifyCertPasswrodArg,
				 pwdData.Length+1+newPwdData.Length+1,
				 delegate(EncryptionStream stream)
				 {
					 stream.WriteByte((byte)pwdData.Length);
					 stream.Write(pwdData,0,pwdData.Length);
					 stream.WriteByte((byte)newPwdData.Length);
					 stream.Write(newPwdData,0,newPwdData.Length);
				 }, null );

			// Only a Success result flips SetCertPassword to true. A failure leaves it unchanged.
			if ( result == ErrorCode.Success ) this.SetCertPassword = true;

			return result;
		}
		#endregion

		#region 获取域中数据服务器的存储空间
		/// <summary>
		/// 获取域中数据服务器的存储空间
		/// </summary>
		/// <param name="spaceList">空间列表</param>
		/// <returns>获取结果</returns>
		public ErrorCode GetDomainDataServerSpace( out DomainSpaceInfo[] spaceList )
		{
			// list stays null unless the reply is Success. Each entry is a total and a used size,
			// eight bytes each.
			DomainSpaceInfo[] list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetDomainDataServerSpaceArg, 0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is a ushort, so at most 65535 entries. It is not checked with
						// CheckLength.
						ushort count = br.ReadUInt16();
						list = new DomainSpaceInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							DomainSpaceInfo info = new DomainSpaceInfo();
							info.Total = br.ReadInt64();
							info.Used = br.ReadInt64();
							list[i] = info;
						}
					}
				} );

			spaceList = list;
			return result;
		}
		#endregion

		#region 获取绑定邮箱的验证码
		/// <summary>
		///  获取绑定邮箱的验证码
		/// </summary>
		/// <param name="newEmail">新邮箱</param>
		/// <returns>成功：ErrorCode.Success;否则返回错误代码</returns>
		public ErrorCode GetBindingEmailVerCode( string newEmail )
		{
			// The new address is sent behind a one-byte length, so it must encode to at most 255
			// bytes.
			byte[] emailData = Encoding.UTF8.GetBytes( newEmail );

			ErrorCode result = this.SendCommand( CommandCode.GetBindingEmailVerCodeArg,
				emailData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)emailData.Length );
					stream.Write( emailData, 0, emailData.Length );
				},
				null );

			if ( result == ErrorCode.Success )
			{
				// The address is remembered only after Success, for ModifyBindingEmail to commit
				// later.
				this.m_NewEmail = newEmail;
			}

			return result;
		}
		#endregion
		#region 修改绑定的邮箱
		/// <summary>
		/// Holds the address from the last successful GetBindingEmailVerCode. It is null until
		/// then, and nothing here clears it.
		/// </summary>
		private string m_NewEmail = null;

		/// <summary>
		///  修改绑定的邮箱
		/// </summary>
		/// <param name="oriEmailVerCode">原邮箱的验证码</param>
		/// <param name="newEmailVerCode">新的邮箱的验证码</param>
		/// <returns></returns>
		public ErrorCode ModifyBindingEmail( string oriEmailVerCode, string newEmailVerCode )
		{
			byte[] oriEmailVerCodeData = Encoding.UTF8.GetBytes( oriEmailVerCode );
			byte[] newEmailVerCodeData = Encoding.UTF8.GetBytes( newEmailVerCode );

			// The pending address is read before sending. If no GetBindingEmailVerCode has
			// succeeded on this instance, it is null, and null is what UserEmail receives on
			// success.
			string newEmail = this.m_NewEmail;

			ErrorCode result = this.SendCommand( CommandCode.ModifyBindingEmailArg,
				oriEmailVerCodeData.Length + 1 + newEmailVerCodeData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)oriEmailVerCodeData.Length );
					stream.Write( oriEmailVerCodeData, 0, oriEmailVerCodeData.Length );
					stream.WriteByte( (byte)newEmailVerCodeData.Length );
					stream.Write( newEmailVerCodeData, 0, newEmailVerCodeData.Length );
				}, null );

			if ( result == ErrorCode.Success )
			{
				// UserEmail changes only after the server accepts both codes.
				this.UserEmail = newEmail;
			}

			return result;
		}
		#endregion

		#region 获取文件信息
		/// <summary>
		///  获取文件信息
		/// </summary>
		/// <param name="fileID">文件ID</param>
		/// <param name="nameSpace">空间名称</param>
		/// <param name="fileInfo">返回的文件信息</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败的原因</returns>
		public ErrorCode GetFileInfo( long fileID, string nameSpace, out GPProtocol.Entity.EncryptedFileInfo fileInfo )
		{
			// The file ID comes before the namespace here, the reverse of the file commands above.
			GPProtocol.Entity.EncryptedFileInfo file = null;
			byte[] nameSpaceData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.GetFileInfoArg,
				8 + nameSpaceData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.WriteByte( (byte)nameSpaceData.Length );
					stream.Write( nameSpaceData, 0, nameSpaceData.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						file = new EncryptedFileInfo();
						// The reply has the same field order as one entry of GetFileInfoList: ID,
						// time, folder, stored name length and derived bytes, stored data length
						// and derived bytes.
						file.FileID = br.ReadInt64();
						file.CreationTime = Function.UtcToLocalDateTime( br.ReadUInt32() );
						file.FolderID = br.ReadInt64();
						int length = br.ReadByte();
						file.EncryptedFileNameLength = (byte)length;
						length = Function.GetAesDataLength( length );
						file.EncryptedFileName = br.ReadBytes( length );
						ushort size = br.ReadUInt16();
						file.EncryptedDataLength = size;
						size = Function.GetAesDataLength( size );
						file.EncryptedData = br.ReadBytes( size );
					}
				} );

			fileInfo = file;
			return result;
		}
		#endregion
		#region 创建文件预览
		/// <summary>
		/// 创建文件预览
		/// </summary>
		/// <param name="fileID">文件ID</param>
		/// <param name="nameSpace">空间名称</param>
		/// <param name="dataLength">加密后预览数据长度</param>
		/// <param name="encryptedData">加密后的预览数据</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败的原因</returns>
		public ErrorCode CreateFilePreview( long fileID, string nameSpace, ushort dataLength, byte[] encryptedData )
		{
			// The payload is the file ID, the namespace behind a byte prefix, the caller's
			// two-byte stored length, then the full encrypted preview.
			byte[] nameSpaceData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.CreateFilePreviewArg,
				8 + nameSpaceData.Length + 1 + 2 + encryptedData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.WriteByte( (byte)nameSpaceData.Length );
					stream.Write( nameSpaceData, 0, nameSpaceData.Length );
					stream.Write( BitConverter.GetBytes( dataLength ), 0, 2 );
					stream.Write( encryptedData, 0, encryptedData.Length );
				}, null );

			return result;
		}
		#endregion
		#region 获取文件预览
		/// <summary>
		/// 获取文件预览
		/// </summary>
		/// <param name="fileID">文件ID</param>
		/// <param name="nameSpace">空间名称</param>
		/// <param name="dataLength">返回加密后预览数据长度</param>
		/// <param name="encryptedData">返回加密后的预览数据</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败的原因</returns>
		public ErrorCode GetFilePreview( long fileID, string nameSpace, out ushort dataLength, out byte[] encryptedData )
		{
			// Both outs keep their defaults (0 and null) unless the reply is Success.
			ushort len = 0;
			byte[] data = null;
			byte[] nameSpaceData = Encoding.UTF8.GetBytes( nameSpace );

			ErrorCode result = this.SendCommand( CommandCode.GetFilePreviewArg,
				8 + nameSpaceData.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.WriteByte( (byte)nameSpaceData.Length );
					stream.Write( nameSpaceData, 0, nameSpaceData.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						len = br.ReadUInt16();
						// The ushort read is the stored length. The number of preview bytes read
						// is GetAesDataLength of it.
						data = br.ReadBytes( Function.GetAesDataLength(len) );
					}
				} );

			dataLength = len;
			encryptedData = data;
			return result;
		}
		#endregion

		#region 上传Bug
		/// <summary>
		/// 上传Bug
		/// </summary>
		/// <param name="bugInfo">Bug信息</param>
		/// <returns></returns>
		public ErrorCode UploadBug( byte[] bugInfo )
		{
			// The bug report goes out behind a two-byte length, so it must be at most 65535 bytes
			// for the prefix to match the bytes written.
			ErrorCode result = this.SendCommand( CommandCode.UploadBugArg,
				bugInfo.Length+2,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( (ushort)bugInfo.Length ), 0, 2 );
					stream.Write( bugInfo, 0, bugInfo.Length );
				}, null
);
			return result;
		}
		#endregion
		#region 创建群文件预览
		/// <summary>
		/// 创建群文件预览
		/// </summary>
		/// <param name="fileID">文件ID</param>
		/// <param name="groupID">群ID</param>
		/// <param name="dataLength">预览数据长度</param>
		/// <param name="encryptedData">加密的预览数据，AES://个人私钥//</param>
		/// <returns>成功：ErrorCode.Success;失败：返回失败的原因</returns>
		public ErrorCode CreateGroupFilePreview( long fileID, long groupID, ushort dataLength, byte[] encryptedData )
		{
			// The payload is the file ID, group ID, the caller's two-byte stored length and the
			// encrypted preview.
			ErrorCode result = this.SendCommand( CommandCode.CreateGroupFilePreviewArg,
				8 + 8 + 2 + encryptedData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( dataLength ), 0, 2 );
					stream.Write( encryptedData, 0, encryptedData.Length );
				}, null
);
			return result;
		}
		#endregion
		#region 获取群文件预览
		/// <summary>
		/// 获取群文件预览
		/// </summary>
		/// <param name="fileID">文件ID</param>
		/// <param name="groupID">群ID</param>
		/// <param name="dataLength">预览数据的长度</param>
		/// <param name="encryptedData">加密的预览数据，AES://个人私钥//</param>
		/// <returns></returns>
		public ErrorCode GetGroupFilePreview( long fileID, long groupID, out ushort dataLength,out byte[] encryptedData )
		{
			// Same reply handling as GetFilePreview, addressed by file and group instead of
			// namespace.
			ushort len = 0;
			byte[] data = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupFilePreviewArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						len = br.ReadUInt16();
						data = br.ReadBytes( Function.GetAesDataLength( len ) );
					}
				}
);
			dataLength = len;
			encryptedData = data;
			return result;
		}
		#endregion

		#region 请求获取二维码验证码
		/// <summary>
		/// 创建扫描二维码登陆的验证码
		/// </summary>
		/// <param name="type">客户端类型</param>
		/// <param name="deviceID">设备ID</param>
		/// <param name="verCodeData">返回会话ID和验证码</param>
		/// <returns>操作结果</returns>
		public ErrorCode CreateQRCodeLoginSession( GPProtocol.Entity.ClientType type, string deviceID, out byte[] verCodeData )
		{
			// The device ID is encoded with UTF-8 and sent behind a one-byte length.
			byte[] deviceData = Encoding.UTF8.GetBytes( deviceID );
			byte[] img = null;

			// The size is 2 + device bytes: the client type byte, the length byte and the device
			// ID.
			ErrorCode result = this.SendCommand( CommandCode.CreateQRCodeLoginSessionArg,
				2+deviceData.Length,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)type );
					stream.BaseStream.WriteByte((byte)(deviceData.Length));
					stream.BaseStream.Write(deviceData,0,deviceData.Length);
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );

						// Session ID and image are parsed as in CreateSession. A zero image length
						// leaves verCodeData null.
						this.m_SessionID = br.ReadBytes( 32 );
						this.IsSessionCreated = true;
						ushort length = br.ReadUInt16();
						if ( length != 0 )
						{
							img = br.ReadBytes( length );
						}

						// On success the codec is replaced by one built from a new random GUID in
						// hex. Unlike Login, this key is not sent in the request.
						this.m_AesCodec = new AesCodec( Function.BytesToHex( Guid.NewGuid().ToByteArray() ) );

					}
				} );
			verCodeData = img;
			return result;
		}
		#endregion
		#region 请求获取登录结果
		/// <summary>
		/// 创建安卓扫描二维码登录信息
		/// </summary>
		/// <param name="verCode">验证码</param>
		/// <param name="qrLoginResult">返回登录结果</param>
		/// <returns>登录结果</returns>
		public ErrorCode GetQRCodeLoginResult( string verCode, out QRLoginResult qrLoginResult )
		{
			byte[] verData = Encoding.UTF8.GetBytes( verCode );

			// qrResult starts at its default, so a non-Success code returns that default.
			QRLoginResult qrResult = default( QRLoginResult );

			ErrorCode result = this.SendCommand( CommandCode.GetQRCodeLoginResultArg,
				1+verData.Length,
				delegate( EncryptionStream stream )
				{
					stream.BaseStream.WriteByte( (byte)(verData.Length) );
					stream.BaseStream.Write( verData, 0, verData.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream.BaseStream );
						// The first reply byte is the QR outcome. The account fields follow only
						// when it equals QRLoginResult.Success, so a Success code with any other
						// outcome leaves the login state untouched.
						qrResult = (QRLoginResult)br.ReadByte();
						if ( qrResult == QRLoginResult.Success )
						{
							// Same field order as the Login reply, but the codec is not replaced
							// here.
							this.UserID = br.ReadInt64();
							this.EncryptedKeyLength = br.ReadByte();
							this.EncryptedKey = br.ReadBytes( (int)Function.GetAesDataLength( this.EncryptedKeyLength ) );
							this.UserEmail = Encoding.UTF8.GetString( br.ReadBytes(  br.ReadByte() ) );
							this.DomainID = br.ReadInt64();
							this.SetCertPassword = br.ReadBoolean();
							this.CanSendNotification = br.ReadBoolean();
							this.IsLogged = true;
							// The keep-alive starts only after the account fields are stored and
							// IsLogged is true.
							this.StartKeepAlive();
						}
					}
				} );

			qrLoginResult = qrResult;

			return result;
		}
		#endregion

		#region 取消扫描二维码登陆请求
		/// <summary>
		/// 取消扫描二维码登陆请求
		/// </summary>
		/// <returns>操作结果</returns>
		public ErrorCode CancelQRCodeLoginSession()
		{
			// Acts only while a session exists. Otherwise it returns Success without contacting
			// the server.
			if ( this.IsSessionCreated )
			{
				// The flags are cleared and the keep-alive stopped before the cancel command is
				// sent, so they are reset even if that send fails.
				this.IsSessionCreated = false;
				this.IsLogged = false;
				this.StopKeepAlive();
				// No payload and no reader: the cancel's result code is returned directly.
				return this.SendCommand( CommandCode.CancelQRCodeLoginSessionArg, 0, null, null );
			}
			return ErrorCode.Success;
		}
		#endregion

		/// <summary>
		/// Adds nothing beyond the base disposal.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// 检查服务器返回的数量或长度是否在应答数据范围内
		/// </summary>
		/// <param name="value">数量或长度</param>
		/// <param name="stream">应答数据流</param>
		/// <returns>数量或长度</returns>
		private static int CheckLength( long value, Stream stream )
		{
			// Rejects negative values, values above int.MaxValue, and values larger than the whole
			// reply stream. A count can never exceed the byte length when every item takes at
			// least one byte. For example, a count of 500 in a 100-byte reply throws.
			if ( value < 0 || value > int.MaxValue || value > stream.Length )
				throw new InvalidDataException( "数据长度超出范围" );
			// The cast is safe after the check, and it lets callers use the result directly as an
			// array size or ReadBytes count.
			return (int)value;
		}
		#region 发送群消息
		 /// <summary>
		/// 发送群消息
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="encryptedMessageLength">加密消息的长度</param>
		/// <param name="encryptedMessage">加密的消息 ://群密钥//</param>
		/// <param name="messageDataLength">附加消息的长度</param>
		/// <param name="callback">发送附加消息发送回调</param>
		/// <param name="messageID">消息ID</param>
		/// <param name="messageTime">消息时间</param>
		/// <returns></returns>
		public ErrorCode SendGroupMessage( long groupID, ushort encryptedMessageLength, byte[] encryptedMessage
			,long messageDataLength, SendCommandCallback callback, out long messageID,out uint messageTime )
		{
			// The callback writes the attached data after the encrypted message. It must write
			// exactly messageDataLength bytes, and with a null callback messageDataLength must be
			// 0.
			long id = 0;
			uint time = 0;

			// The declared size is 10 header bytes (group ID and the two-byte length) plus the
			// message plus the attachment. For example, a 48-byte message with 1000 attachment
			// bytes gives 8 + 2 + 48 + 1000 = 1058.
			ErrorCode result = this.SendCommand( CommandCode.SendGroupMessageArg,
				8+2+encryptedMessage.Length+messageDataLength,
				delegate( EncryptionStream stream )
				{
					stream.Write(BitConverter.GetBytes(groupID),0,8);
					stream.Write( BitConverter.GetBytes( encryptedMessageLength ), 0, 2 );
					stream.Write( encryptedMessage, 0, encryptedMessage.Length );
					if ( callback != null )
						callback( stream );
				},
				delegate( EncryptionStream stream, ErrorCode code ) 
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The reply is the Int64 message ID followed by a uint time. Both stay 0
						// on failure.
						id = br.ReadInt64();
						time = br.ReadUInt32();
					}
				} );
			messageID = id;
			messageTime = time;
			return result;
		}
		#endregion

		#region 发送个人消息
		/// <summary>
		/// 发送个人消息
		/// </summary>
		/// <param name="userID">接受消息的用户ID</param>
		/// <param name="type">消息类型</param>
		/// <param name="groupID">所属的群ID</param>
		/// <param name="encryptedMessageLength">加密消息的长度</param>
		/// <param name="encryptedMessage">加密的消息 AES为:://自己的公钥//://对方的公钥//</param>
		/// <param name="messageDataLength">附加消息的长度</param>
		/// <param name="callback">发送附加消息发送回调</param>
		/// <param name="messageID">消息ID</param>
		/// <param name="messageTime">消息时间</param>
		/// <returns></returns>
		public ErrorCode SendUserMessage( long userID, MessageType type, long groupID, ushort encryptedMessageLength, byte[] encryptedMessage
			, long messageDataLength, SendCommandCallback callback, out long messageID, out uint messageTime )
		{
			// As with SendGroupMessage, the callback must supply exactly messageDataLength bytes,
			// or none with messageDataLength 0.
			long id = 0;
			uint time = 0;

			// The fixed 19 bytes are the user ID 8, type 1, group ID 8 and message length 2.
			ErrorCode result = this.SendCommand( CommandCode.SendUserMessageArg,
				8 + 1 + 8 + 2 + encryptedMessage.Length + messageDataLength,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.WriteByte( (byte)type );
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( encryptedMessageLength ), 0, 2 );
					stream.Write( encryptedMessage, 0, encryptedMessage.Length );
					if ( callback != null )
						callback( stream );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						id = br.ReadInt64();
						time = br.ReadUInt32();
					}
				} );

			messageID = id;
			messageTime = time;
			return result;
		}
		#endregion

		#region 发送文件
		 /// <summary>
		/// 发送文件
		/// </summary>
		/// <param name="userID">接送文件的用户ID</param>
		/// <param name="type">消息类型</param>
		/// <param name="groupID">所属的群ID</param>
		/// <param name="encryptedFileInfoLength">加密后的文件信息长度</param>
		/// <param name="encryptedFileInfo">加密后的文件信息;AES,//AES://自己的公钥//://对方的公钥////</param>
		/// <param name="fileID">文件ID</param>
		/// <returns></returns>
		public ErrorCode SendFile( long userID, MessageType type, long groupID, ushort encryptedFileInfoLength
			, byte[] encryptedFileInfo, out long fileID )
		{
			// Same header as SendUserMessage, without an attachment. On success the reply is the
			// eight-byte file ID.
			long id = 0;

			ErrorCode result = this.SendCommand( CommandCode.SendFileArg,
				8 + 1 + 8 + 2 + encryptedFileInfo.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.WriteByte( (byte)type );
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( encryptedFileInfoLength ), 0, 2 );
					stream.Write( encryptedFileInfo, 0, encryptedFileInfo.Length );
				},
					delegate( EncryptionStream stream, ErrorCode code )
					{
						if ( code == ErrorCode.Success )
						{ 
							byte[] buffer = new byte[8];
							this.Receive( stream, buffer );
							id = BitConverter.ToInt64( buffer, 0 );
						}
					} );

			fileID = id;
			return result;
		}
		#endregion

		#region 接收文件
		 /// <summary>
		/// 接收文件
		/// </summary>
		/// <param name="userID">发送文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <returns></returns>
		public ErrorCode ReceiveFile( long userID, long fileID )
		{
			// The payload is the sender's user ID and the file ID, eight bytes each.
			ErrorCode result = this.SendCommand( CommandCode.ReceiveFileArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				}, null );

			return result; 
		}
		#endregion

		#region 拒绝接收文件
		 /// <summary>
		/// 拒绝接收文件
		/// </summary>
		/// <param name="userID">发送文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <returns></returns>
		public ErrorCode RejectFile( long userID, long fileID )
		{
			// Same sixteen-byte payload as ReceiveFile, under the reject command.
			ErrorCode result = this.SendCommand( CommandCode.RejectFileArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				}, null );

			return result; 
		}
		#endregion

		#region 发送文件数据
		 /// <summary>
		/// 发送文件数据
		/// </summary>
		/// <param name="userID">接收文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="fileLength">加密后文件数据的长度</param>
		/// <param name="fileData">加密后的文件数据;3DES://群密钥//</param>
		/// <returns></returns>
		public ErrorCode SendFileData( long userID, long fileID, long fileLength, byte[] fileData )
		{
			// The size is 24 header bytes plus fileLength. fileData must hold at least fileLength
			// bytes, and fileLength must fit in an int because of the cast below.
			ErrorCode result = this.SendCommand( CommandCode.SendFileDataArg,
				8 + 8 + 8 + fileLength,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileLength ), 0, 8 );
					// Only the first fileLength bytes of fileData are sent, whatever the array's
					// size.
					stream.Write( fileData, 0, (int)fileLength );
				}, null );

			return result;
		}
		/// <summary>
		/// 发送文件数据
		/// </summary>
		/// <param name="userID">接收文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="fileLength">加密后文件数据的长度</param>
		/// <param name="fileStream">加密后的文件数据；3DES://群密钥//</param>
		/// <returns></returns>
		public ErrorCode SendFileData( long userID, long fileID, long fileLength, System.IO.Stream fileStream )
		{
			// Declares the same size as the array overload, but reads the body from fileStream.
			ErrorCode result = this.SendCommand( CommandCode.SendFileDataArg,
				8 + 8 + 8 + fileLength,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileLength ), 0, 8 );
					// Copies in chunks of up to 2 MiB (2 × 1024 × 1024 bytes) until the running
					// total reaches fileLength. For example, 5 MiB takes three reads of 2, 2 and 1
					// MiB.
					byte[] buffer = new byte[2*1024*1024];
					long total = 0;
					while ( total < fileLength )
					{
						// Each write uses the count that Read actually returned, so short reads
						// are forwarded as they are.
						int length = fileStream.Read( buffer, 0, buffer.Length );
						stream.Write( buffer, 0, length );
						total += length;
					}
				}, null );

			return result;
		}
		#endregion

		#region 接收文件数据
		 /// <summary>
		/// 接收文件数据
		/// </summary>
		/// <param name="userID">发送文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="fileData">返回的文件数据；3DES://群密钥//</param>
		/// <returns></returns>
		public ErrorCode ReceiveFileData( long userID, long fileID, out byte[] fileData )
		{
			// data stays null unless the reply is Success.
			byte[] data = null;

			ErrorCode result = this.SendCommand( CommandCode.ReceiveFileDataArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The buffer is sized to the whole reply stream's Length, so the entire
						// reply body becomes the file data.
						data = new byte[stream.Length];
						this.Receive( stream, data );
					}
				} );

			fileData = data;
			return result;
		}
		/// <summary>
		/// 接收文件数据
		/// </summary>
		/// <param name="userID">发送文件的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="outStream">返回的文件数据流；3DES://群密钥//</param>
		/// <returns></returns>
		public ErrorCode ReceiveFileData( long userID, long fileID, Stream outStream )
		{
			// The streaming overload copies the reply into outStream instead of returning an
			// array.
			ErrorCode result = this.SendCommand( CommandCode.ReceiveFileDataArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						byte[] buffer = new byte[2*1024*1024];
						long total = 0;
						// The loop runs until the bytes copied equal the reply stream's Length, in
						// chunks of up to 2 MiB.
						while ( total<stream.Length)
						{
				            int length=stream.Read(buffer,0,buffer.Length);
							outStream.Write(buffer,0,length);
							total+=length;
						}
					}
				} );
			return result;
		}
		#endregion

		#region 取消发送文件
		 /// <summary>
		/// 取消发送文件
		/// </summary>
		/// <param name="userID">对方的用户ID</param>
		/// <param name="fileID">文件ID</param>
		public ErrorCode CancelSendFile( long userID, long fileID )
		{
			// The payload is the peer's user ID and the file ID, sixteen bytes in all.
			ErrorCode result = this.SendCommand( CommandCode.CancelSendFileArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				}, null );
			return result;
		}
		#endregion
		#region 取消接收文件
		 /// <summary>
		/// 取消接收文件
		/// </summary>
		/// <param name="userID">对方的用户ID</param>
		/// <param name="fileID">文件ID</param>
		/// <returns></returns>
		public ErrorCode CancelReceiveFile( long userID, long fileID )
		{
			// Same sixteen-byte payload as CancelSendFile, under the receive-side command.
			ErrorCode result = this.SendCommand( CommandCode.CancelReceiveFileArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
				}, null );
			return result;
		}
		#endregion

		#region 添加好友
		 /// <summary>
		/// 添加好友
		/// </summary>
		/// <param name="userID">被操作的用户ID</param>
		/// <param name="friendGroupID">被添加入的好友组ID</param>
		/// <param name="encryptedRemarkLength">加密后备注的长度</param>
		/// <param name="encryptedRemark">加密的备注:AES://自己的公钥//://对方的公钥////</param>
		/// <param name="encryptedVerDataLength">加密后验证信息的长度</param>
		/// <param name="encryptedVerData">加密的验证信息:AES://自己的公钥//://对方的公钥////</param>
		/// <returns></returns>
		public ErrorCode AddFriend( long userID, long friendGroupID, byte encryptedRemarkLength, byte[] encryptedRemark, ushort encryptedVerDataLength, byte[] encryptedVerData )
		{
			// The payload is two IDs, the caller's remark length byte and remark, then the
			// caller's two-byte verification length and data. Both arrays are written in full.
			ErrorCode result = this.SendCommand( CommandCode.AddFriendArg,
				8 + 8 + 1 + encryptedRemark.Length + 2 + encryptedVerData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( friendGroupID ), 0, 8 );
					stream.WriteByte( encryptedRemarkLength );
					stream.Write( encryptedRemark, 0, encryptedRemark.Length );
					stream.Write( BitConverter.GetBytes( encryptedVerDataLength ), 0, 2 );
					stream.Write( encryptedVerData, 0, encryptedVerData.Length );
				}, null );

			return result;
		}
		#endregion

		#region 删除好友
		 /// <summary>
		/// 删除好友
		/// </summary>
		/// <param name="userID">被操作的用户ID</param>
		/// <returns></returns>
		public ErrorCode DeleteFriend( long userID )
		{
			// Sends only the friend's eight-byte user ID.
			ErrorCode result = this.SendCommand( CommandCode.DeleteFriendArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion

		#region 创建好友组
		 /// <summary>
		/// 创建好友组
		/// </summary>
		/// <param name="encryptedGroupNameLength">加密后的好友组名称长度</param>
		/// <param name="encryptedGroupName">加密好友组名称;AES://自己的公钥//://对方的公钥////</param>
		/// <param name="friendGroupID">好友组ID</param>
		/// <returns></returns>
		public ErrorCode CreateFriendGroup( byte encryptedGroupNameLength, byte[] encryptedGroupName, out long friendGroupID )
		{
			// The encrypted name follows the caller's length byte. On success the new group ID
			// arrives as eight raw bytes.
			long id = 0;

			ErrorCode result = this.SendCommand( CommandCode.CreateFriendGroupArg,
				1 + encryptedGroupName.Length,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( encryptedGroupNameLength );
					stream.Write( encryptedGroupName, 0, encryptedGroupName.Length );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						byte[] buffer = new byte[8];
						this.Receive( stream, buffer );
						id = BitConverter.ToInt64( buffer, 0 );
					}
				} );

			friendGroupID = id;
			return result;
		}
		#endregion

		#region 删除好友组
		 /// <summary>
		/// 删除好友组
		/// </summary>
		/// <param name="friendGroupID">好友组ID</param>
		/// <returns></returns>
		public ErrorCode DeleteFriendGroup( long friendGroupID )
		{
			// Sends only the eight-byte friend group ID.
			ErrorCode result = this.SendCommand( CommandCode.DeleteFriendGroupArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( friendGroupID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion

		#region 移动好友
		 /// <summary>
		/// 移动好友
		/// </summary>
		/// <param name="userID">被操作的用户ID</param>
		/// <param name="friendGroupID">新位置的好友组ID</param>
		/// <returns></returns>
		public ErrorCode MoveFriend( long userID, long friendGroupID )
		{
			// The payload is the user ID, then the destination group ID.
			ErrorCode result = this.SendCommand( CommandCode.MoveFriendArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( friendGroupID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion

		#region 同意添加好友请求
		 /// <summary>
		/// 同意添加好友请求
		/// </summary>
		/// <param name="userID">被操作的用户ID</param>
		/// <param name="friendGroupID">新位置的好友组ID</param>
		/// <param name="encryptedRemarkLength">加密后备注的长度</param>
		/// <param name="encryptedRemark">加密的备注:AES://自己的公钥//://对方的公钥////</param>
		/// <returns></returns>
		public ErrorCode AcceptFriendRequest( long userID, long friendGroupID, byte encryptedRemarkLength, byte[] encryptedRemark )
		{
			// The payload is the requester's ID, the group to place them in, and the remark with
			// the caller's length byte.
			ErrorCode result = this.SendCommand( CommandCode.AcceptFriendRequestArg,
				8 + 8 + 1 + encryptedRemark.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( friendGroupID ), 0, 8 );
					stream.WriteByte( encryptedRemarkLength );
					stream.Write( encryptedRemark, 0, encryptedRemark.Length );
				}, null );

			return result;
		}
		#endregion

		#region 拒绝添加好友请求
		 /// <summary>
		/// 拒绝添加好友请求
		/// </summary>
		/// <param name="userID">被操作的用户ID</param>
		/// <param name="encryptedGroundsLength">加密后拒绝理由的长度</param>
		/// <param name="encryptedGrounds">拒绝添加好友理由:AES://自己的公钥//://对方的公钥////</param>
		/// <returns></returns>
		public ErrorCode RejectFriendRequest( long userID, ushort encryptedGroundsLength, byte[] encryptedGrounds )
		{
			// The payload is the requester's ID and the caller's two-byte length, followed by the
			// encrypted reason.
			ErrorCode result = this.SendCommand( CommandCode.RejectFriendRequestArg,
				8 + 2 + encryptedGrounds.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( encryptedGroundsLength ), 0, 2 );
					stream.Write( encryptedGrounds, 0, encryptedGrounds.Length );
				}, null );

			return result;
		}
		#endregion
		#region 获取好友列表
		 /// <summary>
		/// 获取好友列表
		/// </summary>
		/// <param name="friendList">好友列表</param>
		/// <returns></returns>
		public ErrorCode GetFriendList( out List<Entity.EncryptedFriendInfo> friendList )
		{
			// The result is a List sized to the checked count. It stays null unless the reply is
			// Success.
			List<Entity.EncryptedFriendInfo> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetFriendListArg,
				0,
				null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// An Int32 count, checked against the reply length before the List's
						// capacity is reserved.
						int count = CheckLength( br.ReadInt32(), stream );
						list = new List<GPClient.Entity.EncryptedFriendInfo>( count );

						for ( int i = 0; i < count; i++ )
						{
							Entity.EncryptedFriendInfo info = new Entity.EncryptedFriendInfo();
							info.UserID = br.ReadInt64();
							// Nickname, description and email each use a one-byte prefix. Gender
							// and age sit between them as single bytes.
							info.Nickname = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.Description = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.Gender = (Gender)br.ReadByte();
							info.Age = br.ReadByte();
							info.EMail = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.EncryptedRemarkLength = br.ReadByte();
							// The remark keeps its stored length, and GetAesDataLength of that
							// length decides how many bytes are read.
							info.EncryptedRemark = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedRemarkLength ) );
							info.FriendGroupID = br.ReadInt64();

							list.Add( info );
						}
					}
				} );

			friendList = list;
			return result;
		}
		#endregion
		#region 获取好友组列表
		 /// <summary>
		/// 获取好友组列表
		/// </summary>
		/// <param name="friendGroupList">好友组列表</param>
		/// <returns></returns>
		public ErrorCode GetFriendGroupList( out List<Entity.ClientFriendGroupInfo> friendGroupList )
		{
			// Entry layout: Int64 ID, group type byte, stored name length byte, and derived-length
			// name bytes.
			List<Entity.ClientFriendGroupInfo> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetFriendGroupListArg,
				0, null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						int count = CheckLength( br.ReadInt32(), stream );
						 list= new List<GPClient.Entity.ClientFriendGroupInfo>( count );

						for ( int i = 0; i < count; i++ )
						{
							Entity.ClientFriendGroupInfo info = new Entity.ClientFriendGroupInfo();
							info.ID = br.ReadInt64();
							info.GroupType=(FriendGroupType)br.ReadByte();
							info.EncryptedGroupNameLength = br.ReadByte();
							info.EncryptedGroupName = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedGroupNameLength ) );

							list.Add( info );
						}
					}
				} );

			friendGroupList = list;
			return result;
		}
		#endregion

		#region 发送回执
		 /// <summary>
		/// 发送回执
		/// </summary>
		/// <param name="messageID">消息ID</param>
		/// <returns></returns>
		public ErrorCode SendReceipts( long messageID)
		{
			// Uses the SendCommand overload that takes only a writer. The payload is the
			// eight-byte message ID.
			ErrorCode result = this.SendCommand( CommandCode.SendReceiptsArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( messageID ), 0, 8 );
				} );
			return result;
		}
		#endregion

		#region 获取异常信息列表
		 /// <summary>
		/// 获取异常信息列表
		/// </summary>
		/// <param name="startTime">起始时间</param>
		/// <param name="stopTime">停止时间</param>
		/// <param name="startIndex">查询起始索引</param>
		/// <param name="maxCount">查询最大数量</param>
		/// <param name="type">要查询的条件:All,Received,WaitForStretchOut,NotArrived</param>
		/// <param name="notificationInfoList">异常信息列表</param>
		/// <returns></returns>
		public ErrorCode GetNotificationList( DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, out List<GPProtocol.Entity.NotificationInfo> notificationInfoList )
		{
			// The request omits GetSystemMessage's order byte: 25 bytes in all.
			List<GPProtocol.Entity.NotificationInfo> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetNotificationListArg,
				4+4+8+8+1,
				delegate( EncryptionStream stream )
				{
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(startTime)),0,4);
					stream.Write(BitConverter.GetBytes(Function.LocalToUtcDateTime(stopTime)),0,4);
					stream.Write( BitConverter.GetBytes( startIndex ), 0, 8 );
					stream.Write( BitConverter.GetBytes( maxCount ), 0, 8 );
					stream.WriteByte( (byte)type );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						int count = CheckLength( br.ReadInt32(), stream );
						list = new List<GPProtocol.Entity.NotificationInfo>( count );

						for ( int i = 0; i < count; i++ )
						{
							GPProtocol.Entity.NotificationInfo info = new NotificationInfo();
							// The title uses a byte prefix and the message a ushort prefix, so the
							// message may be up to 65535 bytes.
							info.Title = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.Message = Encoding.UTF8.GetString( br.ReadBytes( br.ReadUInt16() ) );
							// The group count and each per-group range count are ushorts and are
							// not passed through CheckLength.
							int amountOfGroup = br.ReadUInt16();
							info.GroupList = new List<NotificationGroup>( amountOfGroup );
							for ( int j = 0; j < amountOfGroup; j++ )
							{
								GPProtocol.Entity.NotificationGroup group = new NotificationGroup();
								group.GroupName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
								int amountOfUser = br.ReadUInt16();
								for ( int k = 0; k < amountOfUser; k++ )
								{
									// Each range is two Int64 values, passed to Range in the order
									// From, To.
									group.RangeList.Add( new Range( br.ReadInt64(), br.ReadInt64() ) );
								}
								info.GroupList.Add( group );
							}

							// The time, push count and read count come after all groups, so the
							// nested loops must consume each group in full first.
							info.CreationTime = Function.UtcToLocalDateTime( br.ReadUInt32() );
							info.PushCount = br.ReadInt32();
							info.ReadCount = br.ReadInt32();

							list.Add( info );
						}
					}
				} );
			notificationInfoList = list;
			return result;
		}
		#endregion

		#region 发送异常信息
		 /// <summary>
		/// 发送异常信息
		/// </summary>
		/// <param name="msg">异常信息内容</param>
		/// <param name="groupList">组ID集合</param>
		/// <returns></returns>
		public ErrorCode SendNotification( string msg, long[] groupList)
		{
			// The message goes out behind a two-byte length and the group count behind another two
			// bytes. The message must fit in 65535 bytes.
			byte[] msgData = Encoding.UTF8.GetBytes( msg );

			ErrorCode result = this.SendCommand( CommandCode.SendNotificationArg,
				msgData.Length + groupList.Length * 8+2+2,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( (ushort)msgData.Length ), 0, 2 );
					stream.Write(msgData,0,msgData.Length);
					stream.Write( BitConverter.GetBytes( (ushort)groupList.Length ), 0, 2 );
					foreach ( long id in groupList )
					{
						stream.Write( BitConverter.GetBytes( id ), 0, 8 );
					}
				} );

			return result;
		}
		#endregion

		#region 获取服务器图片更改时间
		 /// <summary>
		/// 获取服务器图片更改时间
		/// </summary>
		/// <param name="serverTypeID">服务器类型ID</param>
		/// <param name="changeTime">修改时间</param>
		/// <returns></returns>
		public ErrorCode GetServerPictureChangeTime( long serverTypeID, out DateTime changeTime)
		{
			// time stays DateTime.MinValue unless a uint time is read from a Success reply.
			DateTime time=DateTime.MinValue;

			ErrorCode result = this.SendCommand( CommandCode.GetServerPictureChangeTimeArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( serverTypeID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						time=Function.UtcToLocalDateTime(br.ReadUInt32());
					}
				} );
			changeTime = time;
			return result;
		}
		#endregion

		#region 获取服务器图片
		/// <summary>
		/// 获取服务器图片
		/// </summary>
		/// <param name="serverTypeID">服务器类型ID</param>
		/// <param name="picture">图片</param>
		/// <returns></returns>
		public ErrorCode GetServerPicture( long serverTypeID, out Image picture )
		{
			// img stays null unless the reply is Success.
			Image img = null;

			ErrorCode result = this.SendCommand( CommandCode.GetServerPictureArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( serverTypeID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The image is decoded straight from the reply stream, with no length
						// prefix.
						img = Image.FromStream( stream );
					}
				} );

			picture = img;
			return result;
		}
		#endregion

		#region 获取指定私有服务器类型信息
		 /// <summary>
		/// 获取指定私有服务器类型信息
		/// </summary>
		/// <param name="serverTypeID">服务器类型ID</param>
		/// <param name="typeInfo">服务器类型信息</param>
		/// <returns></returns>
		public ErrorCode GetPrivateServerTypeInfo( long serverTypeID, out GPProtocol.DataServerTypeInfo typeInfo )
		{
			// Parses one entry in the same layout GetServerTypeList uses per type.
			GPProtocol.DataServerTypeInfo info = null;

			ErrorCode result = this.SendCommand( CommandCode.GetPrivateServerTypeInfoArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( serverTypeID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						DataServerTypeInfo tempInfo = new DataServerTypeInfo();
						tempInfo.TypeID = br.ReadInt64();
						tempInfo.TypeName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
						tempInfo.IsFreeVerification = Convert.ToBoolean( br.ReadByte() );
						tempInfo.IsPublic = Convert.ToBoolean( br.ReadByte() );
						int addrCount = (int)br.ReadByte();
						// The assertion runs only in Debug builds. A zero address count still
						// produces an empty AddressList in release builds.
						System.Diagnostics.Debug.Assert( addrCount > 0, "服务器地址数量=" + addrCount );

						tempInfo.AddressList = new ServerAddress[addrCount];

						for ( int i = 0; i < addrCount; i++ )
						{
							ServerAddress addr = new ServerAddress();
							int length = (int)br.ReadByte();
							addr.HostAddress = Encoding.UTF8.GetString( br.ReadBytes( length ) );
							addr.Port = br.ReadUInt16();
							tempInfo.AddressList[i] = addr;
						}
						// The temporary is published only after every field has been read, so info
						// never holds a partly filled object.
						info = tempInfo;
					}
				} );

			typeInfo = info;

			return result;
		}
		#endregion

		#region 探测数据服务器状态
		/// <summary>
		/// 探测指定类型的数据服务器的状态和延迟
		/// </summary>
		/// <param name="typeID">服务器类型ID</param>
		/// <param name="state">服务器状态，延迟为服务器回传的发送时间至今的毫秒数</param>
		/// <returns></returns>
		public ErrorCode GetDataServerStateByTypeID( long typeID, out DataServerStateInfo state )
		{
			// First fetches the type's addresses with GetPrivateServerTypeInfo. The state probe
			// runs only if that call succeeds, and its failure code is returned as is.
			DataServerTypeInfo typeInfo;
			DataServerStateInfo info = null;
			ErrorCode result = this.GetPrivateServerTypeInfo( typeID, out typeInfo );
			if ( result == ErrorCode.Success )
			{
				// A DataClient is built from this client and the type info, then disposed when the
				// probe ends.
				using ( DataClient client = new DataClient( this, typeInfo ) )
				{
					result = client.GetDataServerState( DateTime.Now.Ticks,
						delegate( long sendTime, DataServerState serverState )
						{
							// The delay is the ticks elapsed since the value sent, divided by
							// TicksPerMillisecond. For example, 1,500,000 ticks gives 150 ms.
							info = new DataServerStateInfo() { ServerType = typeInfo, Delay = ( DateTime.Now.Ticks - sendTime ) / TimeSpan.TicksPerMillisecond, State = serverState };
						} );
				}
			}

			// info stays null if the callback never fires, even when result is Success.
			state = info;
			return result;
		}
		#endregion

		#region 获取域信息
		#region 获取号码控制列表
		 /// <summary>
		/// 获取号码控制列表
		/// </summary>
		/// <param name="rangeList">号码控制列表</param>
		/// <returns></returns>
		public ErrorCode GetRangeList( out List<Range> rangeList )
		{
			List<Range> list = null;

			// The reader is passed as the third argument, with no writer. The payload size is 0.
			ErrorCode result = this.SendCommand( CommandCode.GetRangeListArg,
				0,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is a ushort, so at most 65535 ranges. It is not passed through
						// CheckLength.
						ushort count = br.ReadUInt16();
						list = new List<Range>( count );

						for ( int i = 0; i < count; i++ )
						{
							list.Add( new Range( br.ReadInt64(), br.ReadInt64() ) );
						}
					}
				} );

			rangeList = list;

			return result;
		}
		#endregion
		#region 创建异常通知组
		 /// <summary>
		/// 创建通知组
		/// </summary>
		/// <param name="groupName">群名</param>
		/// <param name="rangeList">组范围集合</param>
		/// <param name="groupID"></param>
		/// <returns></returns>
		public ErrorCode CreateNotificationGroup( string groupName, List<Range> rangeList, out long groupID )
		{
			// The name goes out behind a one-byte length, and the range count as a ushort.
			byte[] name = Encoding.UTF8.GetBytes( groupName );
			long id = 0;

			// name + 3 covers the name prefix and the two-byte count. Each range adds 16 bytes
			// (From and To, eight each).
			ErrorCode result = this.SendCommand( CommandCode.CreateNotificationGroupArg,
				name.Length+3+rangeList.Count*16,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte((byte)name.Length);
					stream.Write(name,0,name.Length);
					stream.Write(BitConverter.GetBytes((ushort)rangeList.Count),0,2);
					foreach ( Range item in rangeList )
					{
						stream.Write(BitConverter.GetBytes(item.From),0,8);
						stream.Write(BitConverter.GetBytes(item.To),0,8);
					}
				},
				delegate( EncryptionStream stream, ErrorCode code ) 
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The new group ID is read with ReadInt64. groupID stays 0 on failure.
						id = br.ReadInt64();
					}
				} );

			groupID = id;
			return result;
		}
		#endregion
		#region 删除通知组
		/// <summary>
		/// 删除通知组
		/// </summary>
		/// <param name="groupID">要删除的组ID</param>
		/// <returns></returns>
		public ErrorCode DeleteNotificationGroup( long groupID )
		{
			// Uses the writer-only overload and sends just the eight-byte group ID.
			ErrorCode result = this.SendCommand( CommandCode.DeleteNotificationGroupArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				} );

			return result;
		}
		#endregion
		#region 改变组名及范围
		/// <summary>
		/// 改变组名及范围
		/// </summary>
		/// <param name="groupID">要改变的组ID</param>
		/// <param name="newName">新名</param>
		/// <param name="newList">新范围集合</param>
		/// <returns></returns>
		public ErrorCode ModifyNotificationGroup( long groupID, string newName, List<Range> newList )
		{
			// The layout is CreateNotificationGroup's with the group ID first: 8 + 1 + name + 2 +
			// 16 per range.
			byte[] name = Encoding.UTF8.GetBytes( newName );

			ErrorCode result = this.SendCommand( CommandCode.ModifyNotificationGroupArg,
				8+name.Length+1+2+newList.Count*16,
				delegate( EncryptionStream stream )
				{
					stream.Write(BitConverter.GetBytes(groupID),0,8);
					stream.WriteByte((byte)name.Length);
					stream.Write(name,0,name.Length);
					stream.Write(BitConverter.GetBytes((ushort)newList.Count),0,2);
					foreach ( Range range in newList )
					{
						stream.Write(BitConverter.GetBytes(range.From),0,8);
						stream.Write(BitConverter.GetBytes(range.To),0,8);
					}
				} );

			return result;
		}
		#endregion
		#region 获取域中的所有通知组
		/// <summary>
		/// 获取域中的所有通知组
		/// </summary>
		/// <param name="groupList">组列表</param>
		/// <returns></returns>
		public ErrorCode GetNotificationGroupList( out List<NotificationGroup> groupList )
		{
			// Entry layout: Int64 ID, name with a byte prefix, a ushort range count, then that
			// many Int64 pairs.
			List<NotificationGroup> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetNotificationGroupListArg,
				0,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						int count = CheckLength( br.ReadInt32(), stream );
						list = new List<NotificationGroup>( count );

						for ( int i = 0; i < count; i++ )
						{
							NotificationGroup group = new NotificationGroup();
							group.GroupID = br.ReadInt64();
							group.GroupName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							ushort size=br.ReadUInt16();
							group.RangeList = new List<Range>( size );

							for ( int j = 0; j < size; j++ )
							{
								group.RangeList.Add( new Range( br.ReadInt64(), br.ReadInt64() ) );
							}

							list.Add( group );
						}
					}
				} );

			groupList = list;
			return result;
		}
		#endregion
		#region 客户端状态通知
		 /// <summary>
		/// 客户端状态通知
		/// </summary>
		/// <param name="state">客户端活动状态</param>
		/// <returns></returns>
		public ErrorCode ClientStateNotification( GPProtocol.Entity.ClientActiveState state )
		{
			// A single byte carries the activity state.
			ErrorCode result = this.SendCommand( CommandCode.ClientStateNotificationArg,
				1,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)state );
				} );

			return result;
		}
		#endregion
		#endregion

		#region 空间相关
		#region 获取已使用空间
		 /// <summary>
		/// 获取已使用空间
		/// </summary>
		/// <param name="sum">空间总大小</param>
		/// <param name="used">已用空间大小</param>
		/// <returns></returns>
		public ErrorCode GetUsedSpace( out long sum, out long used )
		{
			// Both outs are assigned only on the normal path. An exception from SendCommand
			// propagates out of the catch unchanged.
			ErrorCode result;

			try
			{
				long totalSpace = 0;
				long usedSpace = 0;

				result = this.SendCommand( CommandCode.GetUsedSpaceArg,
					0,
					null,
					delegate( EncryptionStream stream, ErrorCode code )
					{
						if ( code == ErrorCode.Success )
						{
							// The 16-byte reply is split at offset 8: total first, used second.
							byte[] buffer = new byte[16];
							this.Receive( stream, buffer );
							totalSpace = BitConverter.ToInt64( buffer, 0 );
							usedSpace = BitConverter.ToInt64( buffer, 8 );
						}
					} );

				sum = totalSpace;
				used = usedSpace;
			}
			catch ( Exception )
			{
				throw;
			}

			return result;
		}
		#endregion
		#endregion

		#region 群组相关
		#region 获取群存储空间
		 /// <summary>
		/// 获取群存储空间
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="totalSpace">空间总大小</param>
		/// <param name="usedSpace">已经使用了的空间大小</param>
		/// <returns></returns>
		public ErrorCode GetGroupUsedSpace( long groupID, out long totalSpace, out long usedSpace )
		{
			// The reply is read with ReadInt64 twice, total then used. Both stay 0 on failure.
			long total = 0;
			long used = 0;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupUsedSpaceArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						total = br.ReadInt64();
						used = br.ReadInt64();
					}
				} );

			totalSpace = total;
			usedSpace = used;

			return result;
		}
		#endregion
		#region 创建群
		/// <summary>
		/// 创建群
		/// </summary>
		/// <param name="groupInfo">群信息，不含加密信息</param>
		/// <param name="groupKey">群密钥，包含加密的私钥和公钥，公钥使用createtime的值行对称加密</param>
		/// <param name="serverList">加密后的域信息列表</param>
		/// <param name="transactionID">事务id</param>
		/// <param name="groupID">群ID</param>
		/// <returns></returns>
		public ErrorCode CreateGroup( GPClient.Entity.ClientGroupInfo groupInfo, GPClient.Entity.ClientGroupKey groupKey, List<EncryptedServerInfo> serverList, long transactionID, out long groupID )
		{
			// Name, question and activation code use one-byte prefixes and the description a
			// two-byte prefix. None of the strings may be null.
			byte[] groupNameData = Encoding.UTF8.GetBytes( groupInfo.GroupName );
			byte[] descriptionData = Encoding.UTF8.GetBytes( groupInfo.GroupDescription );
			byte[] questionData = Encoding.UTF8.GetBytes( groupInfo.VerQuestion );
			byte[] activationCode = Encoding.UTF8.GetBytes( groupInfo.ActivationCode );
			long id = 0;

			// The server block is assembled separately so its byte count can go into the declared
			// size. The capacity given is only an initial size hint.
			List<byte> serverInfo = new List<byte>( serverList.Count * 43 );
			// The server count is a single byte, so at most 255 servers fit.
			serverInfo.Add( (byte)serverList.Count );

			foreach ( EncryptedServerInfo info in serverList )
			{
				serverInfo.AddRange( BitConverter.GetBytes( info.ServerTypeID ) );
				serverInfo.AddRange( BitConverter.GetBytes( info.EncryptedDataLength ) );

				// A server's encrypted data is appended only when its stored length is nonzero.
				if ( info.EncryptedDataLength != 0 )
				{
					serverInfo.AddRange( info.EncryptedData );
				}
			}

			// The fixed parts are the name prefix 1, description prefix 2, type 1, verification
			// type 1, question prefix 1, two key lengths of 2 each, activation prefix 1 and
			// transaction 8. The server block adds serverInfo.Count.
			ErrorCode result = this.SendCommand( CommandCode.CreateGroupArg,
				groupNameData.Length + 1 + descriptionData.Length + 2 + 1 + 1
					+ questionData.Length + 1 + groupKey.EncryptedPrivateKey.Length + 2
					+ groupKey.EncryptedKey.Length + 2 + serverInfo.Count + activationCode.Length+1+8,
				delegate( EncryptionStream stream )
				{
					stream.WriteByte( (byte)groupNameData.Length );
					// Empty strings write only their prefix. Skipping the zero-length Write does
					// not change the byte count.
					if ( groupNameData.Length != 0 ) stream.Write( groupNameData, 0, groupNameData.Length );
					stream.Write( BitConverter.GetBytes( (ushort)descriptionData.Length ), 0, 2 );
					if ( descriptionData.Length != 0 ) stream.Write( descriptionData, 0, descriptionData.Length );
					stream.WriteByte( (byte)groupInfo.GroupType );
					stream.WriteByte( (byte)groupInfo.GroupVerType );
					stream.WriteByte( (byte)questionData.Length );
					if ( questionData.Length != 0 ) stream.Write( questionData, 0, questionData.Length );
					stream.Write( BitConverter.GetBytes( groupKey.EncryptedPrivateKeyLength ), 0, 2 );
					stream.Write( groupKey.EncryptedPrivateKey, 0, groupKey.EncryptedPrivateKey.Length );
					stream.Write( BitConverter.GetBytes( groupKey.EncryptedKeyLength ), 0, 2 );
					stream.Write( groupKey.EncryptedKey, 0, groupKey.EncryptedKey.Length );
					// The server block, including its leading count byte, is written in one piece
					// between the keys and the activation code.
					stream.Write( serverInfo.ToArray(), 0, serverInfo.Count );
					stream.WriteByte( (byte)activationCode.Length );
					if ( activationCode.Length != 0 ) stream.Write( activationCode, 0, activationCode.Length );
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// The new group ID arrives as eight raw bytes and is converted in host
						// byte order.
						byte[] buffer = new byte[8];
						this.Receive( stream, buffer );
						id = BitConverter.ToInt64( buffer, 0 );
					}
				} );

			groupID = id;
			return result;
		}
		#endregion
		#region 获取群列表
		/// <summary>
		/// 获取群列表
		/// </summary>
		/// <param name="groupList">群列表,不包含加密信息</param>
		/// <returns></returns>
		public ErrorCode GetGroupList( out List<GPClient.Entity.ClientGroupInfo> groupList )
		{
			// Entry layout: ID, creator flag, name with a byte prefix, description with a ushort
			// prefix, two type bytes, question with a byte prefix, then two Int32 counts.
			List<GPClient.Entity.ClientGroupInfo> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupListArg,
				0,
				null,
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The count is checked against the reply length before the List's capacity
						// is reserved.
						int count = CheckLength( br.ReadInt32(), stream );
						list = new List<GPClient.Entity.ClientGroupInfo>( count );

						for ( int i = 0; i < count; i++ )
						{
							GPClient.Entity.ClientGroupInfo info = new GPClient.Entity.ClientGroupInfo();
							info.GroupID = br.ReadInt64();
							info.Creator = br.ReadBoolean();
							info.GroupName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.GroupDescription = Encoding.UTF8.GetString( br.ReadBytes( br.ReadUInt16() ) );
							info.GroupType = (GroupType)br.ReadByte();
							info.GroupVerType = (GroupVerType)br.ReadByte();
							info.VerQuestion = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							info.GroupMemberCount = br.ReadInt32();
							info.MaxGroupMember = br.ReadInt32();

							list.Add( info );
						}
					}
				} );
			groupList = list;
			return result;
		}
		#endregion
		#region 获取群密钥信息
		/// <summary>
		/// 获取群密钥
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupKey">群密钥</param>
		/// <returns></returns>
		public ErrorCode GetGroupKey( long groupID, out GPClient.Entity.ClientGroupKey groupKey )
		{
			// key stays null unless the reply is Success. Both key blocks use RSA-derived byte
			// counts.
			GPClient.Entity.ClientGroupKey key = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupKeyArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						key = new GPClient.Entity.ClientGroupKey();
						// Each key has a ushort stored length, then GetRsaDataLength of it in
						// bytes; the public key comes first and then the private key.
						key.EncryptedKeyLength = br.ReadUInt16();
						key.EncryptedKey =
							br.ReadBytes( Function.GetRsaDataLength( key.EncryptedKeyLength ) );
						key.EncryptedPrivateKeyLength = br.ReadUInt16();
						key.EncryptedPrivateKey =
							br.ReadBytes( Function.GetRsaDataLength( key.EncryptedPrivateKeyLength ) );
					}
				} );

			groupKey = key;
			return result;
		}
		#endregion
		#region 加入群组
		/// <summary>
		/// 加入群组
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="encryptedAnswerLength">加密后答案的长度</param>
		/// <param name="encryptedAnswer">加密后的答案AES://群公钥//://自己个人密钥////</param>
		/// <returns></returns>
		public ErrorCode JoinGroup( long groupID, ushort encryptedAnswerLength, byte[] encryptedAnswer )
		{
			// The payload is the group ID, the caller's two-byte answer length, then the encrypted
			// answer.
			ErrorCode result = this.SendCommand( CommandCode.JoinGroupArg,
				8 + 2 + encryptedAnswer.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( encryptedAnswerLength ), 0, 2 );
					stream.Write( encryptedAnswer, 0, encryptedAnswer.Length );
				}, null );

			return result;
		}
		#endregion
		#region 解散群
		/// <summary>
		/// 解散群
		/// </summary>
		/// <param name="groupID">被解散的群ID</param>
		/// <returns></returns>
		public ErrorCode DisbandGroup( long groupID )
		{
			// Sends only the group ID.
			ErrorCode result = this.SendCommand( CommandCode.DisbandGroupArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 转让群
		/// <summary>
		/// 转让群
		/// </summary>
		/// <param name="groupID">被移交的群ID</param>
		/// <param name="userID">移交给的用户ID</param>
		/// <returns></returns>
		public ErrorCode TransferGroup( long groupID, long userID )
		{
			// The payload is the group ID, then the new owner's user ID.
			ErrorCode result = this.SendCommand( CommandCode.TransferGroupArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 退出群组
		/// <summary>
		/// 退出群组
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <returns></returns>
		public ErrorCode ExitGroup( long groupID )
		{
			// Sends only the group ID of the group being left.
			ErrorCode result = this.SendCommand( CommandCode.ExitGroupArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 设置群信息
		/// <summary>
		/// 设置群信息
		/// </summary>
		/// <param name="groupInfo">群信息，不含加密信息</param>
		/// <returns></returns>
		public ErrorCode SetGroupInfo( GPClient.Entity.ClientGroupInfo groupInfo )
		{
			// The group ID is taken from groupInfo, and the name, description and question must be
			// non-null strings.
			byte[] groupNameData = Encoding.UTF8.GetBytes( groupInfo.GroupName );
			byte[] descriptionData = Encoding.UTF8.GetBytes( groupInfo.GroupDescription );
			byte[] questionData = Encoding.UTF8.GetBytes( groupInfo.VerQuestion );

			// 8 for the ID, 1 + name, 2 + description, the two type bytes, then 1 + question.
			ErrorCode result = this.SendCommand( CommandCode.SetGroupInfoArg,
				8 + 1 + groupNameData.Length + 2 + descriptionData.Length + 1 +
					1 + 1 + questionData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupInfo.GroupID ), 0, 8 );
					stream.WriteByte( (byte)groupNameData.Length );
					stream.Write( groupNameData, 0, groupNameData.Length );
					stream.Write( BitConverter.GetBytes( (ushort)descriptionData.Length ), 0, 2 );
					stream.Write( descriptionData, 0, descriptionData.Length );
					stream.WriteByte( (byte)groupInfo.GroupType );
					stream.WriteByte( (byte)groupInfo.GroupVerType );
					stream.WriteByte( (byte)questionData.Length );
					stream.Write( questionData, 0, questionData.Length );
				}, null );

			return result;
		}
		#endregion
		#region 获取群信息
		/// <summary>
		/// 获取群信息
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupInfo">群信息</param>
		/// <returns></returns>
		public ErrorCode GetGroupInfo( long groupID, out GPClient.Entity.ClientGroupInfo groupInfo )
		{
			// The reply carries no group ID or creator flag, so those fields of the result keep
			// their defaults.
			GPClient.Entity.ClientGroupInfo group = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupInfoArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						group = new GPClient.Entity.ClientGroupInfo();
						group.GroupName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
						group.GroupDescription = Encoding.UTF8.GetString( br.ReadBytes( br.ReadUInt16() ) );
						group.GroupType = (GroupType)br.ReadByte();
						group.GroupVerType = (GroupVerType)br.ReadByte();
						group.VerQuestion = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
						group.GroupMemberCount = br.ReadInt32();
						group.MaxGroupMember = br.ReadInt32();
					}
				} );

			groupInfo = group;
			return result;
		}
		#endregion
		#region 获取群公告
		/// <summary>
		/// 获取群公告
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupBulletinLength">返回加密后群公告的长度</param>
		/// <param name="groupBulletin">返回加密后群公告的AES://群公钥//://自己个人密钥////</param>
		/// <returns></returns>
		public ErrorCode GetGroupBulletin( long groupID, out ushort groupBulletinLength, out byte[] groupBulletin )
		{
			ushort len = 0;
			byte[] data = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupBulletinArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					// 只有成功时才有公告
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						len = br.ReadUInt16();
						// The ushort is the stored length. The bulletin bytes read are
						// GetAesDataLength of it.
						data = br.ReadBytes( (int)Function.GetAesDataLength( len ) );
					}
				} );

			groupBulletinLength = len;
			groupBulletin = data;
			return result;
		}
		#endregion
		#region 修改群公告
		/// <summary>
		/// 修改群公告
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupBulletinLength">加密后群公告的长度</param>
		/// <param name="groupBulletin">加密后群公告的AES://群公钥//://自己个人密钥////</param>
		/// <returns></returns>
		public ErrorCode ModifyGroupBulletin( long groupID, ushort groupBulletinLength, byte[] groupBulletin )
		{
			// The payload is the group ID, the caller's two-byte stored length and the full
			// bulletin array.
			ErrorCode result = this.SendCommand( CommandCode.ModifyGroupBulletinArg,
				8 + 2 + groupBulletin.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( groupBulletinLength ), 0, 2 );
					stream.Write( groupBulletin, 0, groupBulletin.Length );
				},
				null );

			return result;
		}
		#endregion
		#region 修改群简介
		/// <summary>
		/// 修改群简介
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupDescription">群简介</param>
		/// <returns></returns>
		public ErrorCode ModifyGroupDescription( long groupID, string groupDescription )
		{
			// The description goes out behind a two-byte length, so it must encode to at most
			// 65535 bytes.
			byte[] data = Encoding.UTF8.GetBytes( groupDescription );

			ErrorCode result = this.SendCommand( CommandCode.ModifyGroupDescriptionArg,
				8 + 2 + data.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( (ushort)data.Length ), 0, 2 );
					stream.Write( data, 0, data.Length );
				}, null );

			return result;
		}
		#endregion
		#region 修改群验证方式
		/// <summary>
		/// 修改群验证方式
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="verType">验证类型</param>
		/// <param name="question">验证问题</param>
		/// <returns></returns>
		public ErrorCode ModifyGroupVerType( long groupID, GroupVerType verType, string question )
		{
			byte[] data = Encoding.UTF8.GetBytes( question );

			// 8 + 2 counts the group ID, the verification type byte and the question's one-byte
			// prefix.
			ErrorCode result = this.SendCommand( CommandCode.ModifyGroupVerTypeArg,
				8 + 2 + data.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( (byte)verType );
					stream.WriteByte( (byte)data.Length );
					stream.Write( data, 0, data.Length );
				}, null );

			return result;
		}
		#endregion
		#region 修改群名称
		/// <summary>
		/// 修改群名称
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupName">群名称</param>
		/// <returns></returns>
		public ErrorCode ModifyGroupName( long groupID, string groupName )
		{
			// The name goes out behind a one-byte length, so it must encode to at most 255 bytes.
			byte[] data = Encoding.UTF8.GetBytes( groupName );

			ErrorCode result = this.SendCommand( CommandCode.ModifyGroupNameArg,
				8 + 1 + data.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( (byte)data.Length );
					stream.Write( data, 0, data.Length );
				}, null );

			return result;
		}
		#endregion
		#region 修改群类型
		/// <summary>
		/// 修改群类型
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupType">群类型</param>
		/// <returns></returns>
		public ErrorCode ModifyGroupType( long groupID, GroupType groupType )
		{
			// The payload is the group ID and the type byte.
			ErrorCode result = this.SendCommand( CommandCode.ModifyGroupTypeArg,
				8 + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( (byte)groupType );
				}, null );

			return result;
		}
		#endregion
		#region 设置群图片
		 /// <summary>
		/// 设置群图片
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="imageData">图片数据</param>
		/// <returns></returns>
		public ErrorCode SetGroupPicture( long groupID, byte[] imageData )
		{
			// The image goes out behind a four-byte int length, after the group ID.
			ErrorCode result = this.SendCommand( CommandCode.SetGroupPictureArg,
				8 + 4 + imageData.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( imageData.Length ), 0, 4 );
					stream.Write( imageData, 0, imageData.Length );
				}, null );
			return result;
		}
		#endregion
		#region 获取群图片
		 /// <summary>
		/// 获取群图片
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="type">预览类型</param>
		/// <param name="imageData">图片数据</param>
		/// <returns></returns>
		public ErrorCode GetGroupPicture( long groupID, PreviewType type, out byte[] imageData )
		{
			// data stays null unless the reply is Success.
			byte[] data = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupPictureArg,
				8 + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( (byte)type );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The Int32 length is checked against the reply length before the bytes
						// are read.
						int length = CheckLength( br.ReadInt32(), stream );
						data = br.ReadBytes( length );
					}
				} );

			imageData = data;
			return result;
		}
		#endregion
		#region 获取群图片更改时间
		 /// <summary>
		/// 获取群图片更改时间
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="changeTime">发生修改的时间</param>
		/// <returns></returns>
		public ErrorCode GetGroupPictureChangeTime( long groupID, out DateTime changeTime )
		{
			DateTime dt = DateTime.MinValue;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupPictureChangeTimeArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						// Four raw bytes are read through Receive, then converted as a uint time.
						// dt stays MinValue on failure.
						byte[] buffer = new byte[4];
						this.Receive( stream, buffer );
						uint value = BitConverter.ToUInt32( buffer, 0 );
						dt = Function.UtcToLocalDateTime( value );
					}
				} );

			changeTime = dt;
			return result;
		}
		#endregion
		#region 获取群成员列表
		 /// <summary>
		/// 获取群成员列表
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupMemberInfoList">群成员列表</param>
		/// <returns></returns>
		public ErrorCode GetGroupMemberList( long groupID, out List<GPClient.Entity.ClientGroupMemberInfo> groupMemberInfoList )
		{
			// Entry layout: user ID, member type byte, and the in-group nickname with a byte
			// prefix.
			List<GPClient.Entity.ClientGroupMemberInfo> list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupMemberListArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						int count = CheckLength( br.ReadInt32(), stream );
						list = new List<GPClient.Entity.ClientGroupMemberInfo>( count );

						for ( int i = 0; i < count; i++ )
						{
							GPClient.Entity.ClientGroupMemberInfo info = new GPClient.Entity.ClientGroupMemberInfo();
							info.UserID = br.ReadInt64();
							info.MemberType = (GroupMemberType)br.ReadByte();
							info.GroupNikeName = Encoding.UTF8.GetString( br.ReadBytes( br.ReadByte() ) );
							list.Add( info );
						}
					}
				} );

			groupMemberInfoList = list;

			return result;
		}
		#endregion
		#region 移出群成员
		/// <summary>
		/// 移出群成员
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="userID">要被移出的成员</param>
		/// <returns></returns>
		public ErrorCode DeleteGroupMember( long groupID, long userID )
		{
			// The payload is the group ID, then the user ID to remove.
			ErrorCode result = this.SendCommand( CommandCode.DeleteGroupMemberArg,
				8 + 8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 设置群内昵称
		/// <summary>
		/// 设置群内昵称
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="nikeName">昵称</param>
		/// <returns></returns>
		public ErrorCode SetGroupMemberNikeName( long groupID, string nikeName )
		{
			// The nickname goes out behind a one-byte length, so it must encode to at most 255
			// bytes.
			byte[] data = Encoding.UTF8.GetBytes( nikeName );

			ErrorCode result = this.SendCommand( CommandCode.SetGroupMemberNikeNameArg,
				8 + 1 + data.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( (byte)( data.Length ) );
					stream.Write( data, 0, data.Length );
				}, null );

			return result;
		}
		#endregion
		#region 允许加入群
		/// <summary>
		/// 允许加入群
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="userID">被允许加入的用户ID</param>
		/// <param name="encryptedPrivateKeyLength">群私钥长度，使用被添加入的用户的公钥进行加密</param>
		/// <param name="encryptedPrivateKey">群私钥，使用被添加入的用户的公钥进行加密</param>
		/// <param name="encryptedKeyLength">群公钥长度，使用群建立时间进行行对称加密</param>
		/// <param name="encryptedKey">群公钥，使用群建立时间进行行对称加密</param>
		/// <returns></returns>
		public ErrorCode AllowJoinGroup( long groupID, long userID, ushort encryptedPrivateKeyLength, byte[] encryptedPrivateKey, ushort encryptedKeyLength, byte[] encryptedKey )
		{
			// Each key is written with the caller's two-byte length and its full array. The
			// declared size uses the arrays' real lengths.
			ErrorCode result = this.SendCommand( CommandCode.AllowJoinGroupArg,
				8 + 8 + 2 + encryptedPrivateKey.Length + 2 + encryptedKey.Length,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( encryptedPrivateKeyLength ), 0, 2 );
					stream.Write( encryptedPrivateKey, 0, encryptedPrivateKey.Length );
					stream.Write( BitConverter.GetBytes( encryptedKeyLength ), 0, 2 );
					stream.Write( encryptedKey, 0, encryptedKey.Length );
				}, null );

			return result;
		}
		#endregion
		#region 拒绝加入群
		/// <summary>
		/// 拒绝加入群
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="userID">被拒绝加入的用户ID</param>
		/// <param name="groundsLength">拒绝原因的长度</param>
		/// <param name="grounds">拒绝理由的内容，使用群公钥和自己的私钥加密</param>
		/// <param name="reject">是否是禁止以后再加入群</param>
		/// <returns></returns>
		public ErrorCode RefusedJoinGroup( long groupID, long userID, ushort groundsLength, byte[] grounds,bool reject )
		{
			// The reject flag is the last byte: 0 for false, 1 for true.
			ErrorCode result = this.SendCommand( CommandCode.RefusedJoinGroupArg,
				8 + 8 + 2 + grounds.Length + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( groundsLength ), 0, 2 );
					stream.Write( grounds, 0, grounds.Length );
					stream.WriteByte( Convert.ToByte( reject ) );
				}, null );

			return result;
		}
		#endregion
		#region 修改组成员类型
		 /// <summary>
		/// 修改组成员类型
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="userID">用户ID</param>
		/// <param name="type">类型</param>
		/// <returns></returns>
		public ErrorCode SetGroupMemberType( long groupID, long userID, GroupMemberType type )
		{
			// The payload is the group ID, the user ID and the member type byte, 17 bytes in all.
			ErrorCode result = this.SendCommand( CommandCode.SetGroupMemberTypeArg,
				8 + 8 + 1,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( userID ), 0, 8 );
					stream.WriteByte( (byte)type );
				}, null );
			return result;
		}
		#endregion
		#region 获取群域列表
		 /// <summary>
		/// 群域列表
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="groupDataServerList">群域列表</param>
		/// <returns></returns>
		public ErrorCode GetGroupDataServerList( long groupID, out EncryptedServerInfo[] groupDataServerList )
		{
			// Same entry layout as GetDataServerInfoList, with the time converted through
			// Function.UtcToLocalDateTime.
			EncryptedServerInfo[] list = null;

			ErrorCode result = this.SendCommand( CommandCode.GetGroupDataServerListArg,
				8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedServerInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedServerInfo info = new EncryptedServerInfo();
							info.ServerID = br.ReadInt64();
							info.NewServerID = br.ReadInt64();
							info.ServerTypeID = br.ReadInt64();
							info.CreationTime = Function.UtcToLocalDateTime( br.ReadUInt32() );
							info.EncryptedDataLength = br.ReadUInt16();
							info.EncryptedData = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedDataLength ) );

							list[i] = info;
						}
					}
				} );

			groupDataServerList = list;
			return result;
		}
		#endregion
		#endregion

		#region 群文件相关
		#region 创建群文件信息
		/// <summary>
		/// 创建群文件信息
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="encryptedFileNameLength">加密的文件名长度</param>
		/// <param name="encryptedFileName">加密的文件名:AES://群公钥//://静态密码////</param>
		/// <param name="encryptedDataLength">加密的数据长度</param>
		/// <param name="encryptedData">加密的数据:AES://群公钥//://静态密码////</param>
		/// <param name="transactionID">事务ID</param>
		/// <param name="fileID">文件ID</param>
		/// <returns></returns>
		public ErrorCode CreateGroupFileInfo( long groupID, byte encryptedFileNameLength, byte[] encryptedFileName, ushort encryptedDataLength, byte[] encryptedData, long transactionID, out long fileID )
		{
			// The payload is the group ID, name length byte and name, two-byte data length and
			// data, then the transaction ID. On success the reply is the new file ID.
			long id = 0;

			ErrorCode result = this.SendCommand( CommandCode.CreateGroupFileInfoArg,
				8 + 1 + encryptedFileName.Length + 2 + encryptedData.Length+8,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.WriteByte( encryptedFileNameLength );
					stream.Write( encryptedFileName, 0, encryptedFileName.Length );
					stream.Write( BitConverter.GetBytes( encryptedDataLength ), 0, 2 );
					stream.Write( encryptedData, 0, encryptedData.Length );
					stream.Write( BitConverter.GetBytes(transactionID),0,8);
				},
				delegate( EncryptionStream stream, ErrorCode code )
				{
					if ( code == ErrorCode.Success )
					{
						byte[] buffer = new byte[8];
						this.Receive( stream, buffer );
						id = BitConverter.ToInt64( buffer, 0 );
					}
				} );

			fileID = id;
			return result;
		}
		#endregion
		#region 删除群文件信息
		/// <summary>
		/// 删除群文件信息
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="fileID">文件ID</param>
		/// <param name="transactionID">创建上传文件的事务ID</param>
		/// <returns></returns>
		public ErrorCode DeleteGroupFileInfo( long groupID, long fileID, long transactionID )
		{
			// 24 bytes: group, file and transaction IDs, eight each.
			ErrorCode result = this.SendCommand( CommandCode.DeleteGroupFileInfoArg,
				24,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( fileID ), 0, 8 );
					stream.Write( BitConverter.GetBytes( transactionID ), 0, 8 );
				}, null );

			return result;
		}
		#endregion
		#region 获取群文件总数
		 /// <summary>
		/// 获取群文件总数
		/// </summary>
		/// <param name="startTime">起始时间</param>
		/// <param name="stopTime">停止时间</param>
		/// <param name="fileCount">群文件总数</param>
		/// <returns></returns>
		public ErrorCode GetGroupFileCount( long groupID, DateTime startTime, DateTime stopTime, out long fileCount )
		{
			long count=0;

			// 16 bytes: the eight-byte group ID and the first four bytes of each converted time.
			ErrorCode result = this.SendCommand( CommandCode.GetGroupFileCountArg,
				16,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes(Function.LocalToUtcDateTime(startTime)),0,4);
					stream.Write( BitConverter.GetBytes(Function.LocalToUtcDateTime(stopTime)),0,4);
				},
				delegate( EncryptionStream stream, ErrorCode code ) 
				{
					if ( code == ErrorCode.Success )
					{
						// The count arrives as eight raw bytes. fileCount stays 0 on failure.
						byte[] buffer = new byte[8];
						this.Receive( stream, buffer );
						count = BitConverter.ToInt64( buffer, 0 );
					}
				} );

			fileCount = count;
			return result;
		}
		#endregion
		#region 获取群文件列表
		/// <summary>
		/// 获取群文件列表
		/// </summary>
		/// <param name="groupID">群ID</param>
		/// <param name="startTime">起始时间</param>
		/// <param name="stopTime">停止时间</param>
		/// <param name="startIndex">起始下标</param>
		/// <param name="maxCount">最大个数</param>
		/// <param name="type">要查询的条件</param>
		/// <param name="desc">是否是降序</param>
		/// <param name="groupFileList">群文件列表</param>
		/// <returns></returns>
		public ErrorCode GetGroupFileList( long groupID
			, DateTime startTime, DateTime stopTime
			, long startIndex, long maxCount, SelectType type, bool desc
			, out EncryptedGroupFileInfo[] groupFileList )
		{
			EncryptedGroupFileInfo[] list = null;

			// 34 bytes: group ID 8, two times of 4, start index and max count of 8 each, and the
			// type and order bytes.
			ErrorCode result = this.SendCommand( CommandCode.GetGroupFileListArg,
				34,
				delegate( EncryptionStream stream )
				{
					stream.Write( BitConverter.GetBytes( groupID ), 0, 8 );
					stream.Write( BitConverter.GetBytes(Function.LocalToUtcDateTime(startTime)),0,4);
					stream.Write( BitConverter.GetBytes(Function.LocalToUtcDateTime(stopTime)),0,4);
					stream.Write( BitConverter.GetBytes( startIndex ), 0, 8 );
					stream.Write( BitConverter.GetBytes( maxCount ), 0, 8 );
					stream.WriteByte( (byte)type );
					stream.WriteByte( Convert.ToByte( desc ) );
				},
				delegate( EncryptionStream stream, ErrorCode code ) 
				{
					if ( code == ErrorCode.Success )
					{
						BinaryReader br = new BinaryReader( stream );
						// The Int64 count is checked against the reply length before the array is
						// allocated.
						long count = CheckLength( br.ReadInt64(), stream );
						list = new EncryptedGroupFileInfo[count];

						for ( int i = 0; i < count; i++ )
						{
							EncryptedGroupFileInfo info = new EncryptedGroupFileInfo();
							// The reply entries carry no group ID, so it is copied from the
							// argument.
							info.GroupID = groupID;
							info.FileID = br.ReadInt64();
							info.UserID = br.ReadInt64();
							info.CreationTime = Function.UtcToLocalDateTime( br.ReadUInt32() );
							info.EncryptedFileNameLength = br.ReadByte();
							// The name and data each keep their stored length, and the number of
							// bytes read is GetAesDataLength of that length.
							info.EncryptedFileName = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedFileNameLength ) );
							info.EncryptedDataLength = br.ReadUInt16();
							info.EncryptedData = br.ReadBytes( (int)Function.GetAesDataLength( info.EncryptedDataLength ) );

							list[i] = info;
						}
					}
				} );

			groupFileList = list;

			return result;
		}
		#endregion
		#endregion
	}
		#endregion
}
