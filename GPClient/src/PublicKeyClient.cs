/*
 * Sends key upload and key fetch commands for users and groups over its own connection, while
 * reporting the AES codec and session id of an existing UserClient. Upload methods write a ushort
 * length prefix, the key bytes and an 8-byte transaction id. Fetch methods write the 8-byte user
 * or group id and, on success, read back a ushort length followed by that many key bytes. Each
 * method returns SendCommand's error code unchanged.
 */
using System;
using System.IO;
using GPCommon;
using GPProtocol;

namespace GPClient
{
    internal sealed class PublicKeyClient : ClientBase
    {
        private UserClient Client = null;

        /// <summary>
        /// Both overrides read through to Client on every access, so they reflect the user client's
        /// current values rather than a copy taken at construction.
        /// </summary>
        public override AesCodec AesCodec { get { return Client.AesCodec; } }
        protected override internal byte[] SessionID { get { return Client.SessionID; } }
        public PublicKeyClient(UserClient client, string server, int port)
            : base(server, port)
        {
            Client = client;
        }

        /// <summary>
        /// 上传用户aes密钥
        /// </summary>
        /// <param name="publicKey"></param>
        /// <param name="transactionID"></param>
        /// <returns></returns>
        public ErrorCode CreateUserPublicKey(byte[] publicKey, long transactionID)
        {
            // The declared length must match the bytes written: for a 128-byte key it is 2 + 128 +
            // 8 = 138. The prefix is cast to ushort, so a key must stay below 65536 bytes for the
            // prefix to equal its length.
            ErrorCode code = SendCommand(CommandCode.CREATE_USER_AESKEY_REQUEST, 2 + publicKey.Length + 8, (stream) =>
            {
                stream.Write(BitConverter.GetBytes((ushort)publicKey.Length), 0, 2);
                stream.Write(publicKey, 0, publicKey.Length);
                stream.Write(BitConverter.GetBytes(transactionID), 0, 8);
            }, null);
            return code;
        }
        /// <summary>
        /// 获取用户RSA公钥
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public ErrorCode GetUserPublicKey(long userID, out byte[] publicKey)
        {
            byte[] key = null;
            ErrorCode code = SendCommand(CommandCode.GET_USER_AESKEY_REQUEST, 8,
                (stream) =>
                {
                    stream.BaseStream.Write(BitConverter.GetBytes(userID), 0, 8);
                },
                (stream, respCode) =>
                {
                    // On any other code key stays null, so the out parameter is null whenever the
                    // call does not succeed.
                    if (respCode == ErrorCode.SUCCESS)
                    {
                        BinaryReader reader = new BinaryReader(stream.BaseStream);
                        // The length prefix is read first and then exactly that many bytes;
                        // ReadBytes returns fewer if the stream ends early.
                        key = reader.ReadBytes(reader.ReadUInt16());
                    }
                }
            );

            publicKey = key;
            return code;
        }
        /// <summary>
        /// 上传群RSA公钥
        /// </summary>
        /// <param name="publicKey"></param>
        /// <param name="transactionID"></param>
        /// <returns></returns>
        public ErrorCode CreateGroupPublicKey(byte[] publicKey, long transactionID)
        {
            // Same layout as the user key upload: ushort length, key bytes, then the 8-byte
            // transaction id.
            ErrorCode code = SendCommand(CommandCode.CREATE_GROUP_RSA_REQUEST, 2 + publicKey.Length + 8, (stream) =>
            {
                stream.Write(BitConverter.GetBytes((ushort)publicKey.Length), 0, 2);
                stream.Write(publicKey, 0, publicKey.Length);
                stream.Write(BitConverter.GetBytes(transactionID), 0, 8);
            }, null);
            return code;
        }
        /// <summary>
        /// 获取群RSA公钥
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public ErrorCode GetGroupPublicKey(long groupID, out byte[] publicKey)
        {
            byte[] key = null;
            ErrorCode code = SendCommand(CommandCode.GET_GROUP_RSA_REQUEST, 8,
                (stream) =>
                {
                    stream.BaseStream.Write(BitConverter.GetBytes(groupID), 0, 8);
                },
                (stream, respCode) =>
                {
                    if (respCode == ErrorCode.SUCCESS)
                    {
                        BinaryReader reader = new BinaryReader(stream.BaseStream);
                        key = reader.ReadBytes(reader.ReadUInt16());
                    }
                }
            );

            publicKey = key;
            return code;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
