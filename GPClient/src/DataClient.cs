/*
 * Builds the request frames for a data server's login, file and group-file commands and hands each
 * one to ClientBase.SendCommand, which opens a new connection per call. Each method writes its
 * fields in order through a send callback into the encrypted payload and declares their total size
 * up front. Any reply payload is read in a receive callback that runs before SendCommand returns,
 * so values captured there can be copied into out parameters afterwards. Namespace commands start
 * with a one-byte length and the UTF-8 namespace, while group commands use only 8-byte fields
 * written with BitConverter. The session ID and key come from the owning UserClient.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using GPCommon;
using GPProtocol;

namespace GPClient
{
    /// <summary>
    /// Every command here uses the four-argument SendCommand, so each direction gets its own
    /// UnsafeAesCodec built from the owner's key data, and every call opens and closes its own TCP
    /// connection.
    /// </summary>
    sealed class DataClient : ClientBase
    {
        /// <summary>
        /// 数据服务器类型信息
        /// </summary>
        public DataServerTypeInfo ServerType { get; private set; }

        /// <summary>
        /// AesCodec and SessionID are read from this client on every command, so a DataClient
        /// shares its owner's session and key.
        /// </summary>
        private UserClient Client = null;

        /// <summary>
        /// Only the first entry of AddressList is used for the host and port; an empty list throws
        /// here.
        /// </summary>
        public DataClient(UserClient client, DataServerTypeInfo typeInfo)
            : base(typeInfo.AddressList[0].HostAddress.ToString(), typeInfo.AddressList[0].Port)
        {
            // Assigned only after the base constructor has resolved and probed the address, which
            // needs no session. A null client therefore surfaces on the first command, when
            // SessionID or AesCodec is read.
            Client = client;
            // The whole type info is kept, although the base constructor connected using only
            // AddressList[0].
            ServerType = typeInfo;
        }

        public override AesCodec AesCodec
        {
            get
            {
                // Read anew on every command, so a key the owner obtains or replaces after this
                // client is built is used by the next command. A null result makes SendCommand
                // pass a null codec to EncryptionStream.
                return Client.AesCodec;
            }
        }

        protected internal override byte[] SessionID
        {
            get
            {
                // When the owner has no session this is null, and SendCommand leaves the header's
                // 32-byte session slot unfilled.
                return Client.SessionID;
            }
        }

        /// <summary>
        /// Each string is sent as a one-byte length followed by its UTF-8 bytes, so any value
        /// longer than 255 bytes has its length truncated by the byte cast. The total adds 3 for
        /// the three length bytes; for example, "ab", "cde" and "1234" give 2+3+4+3 = 12.
        /// Heartbeats start only on success.
        /// </summary>
        public ErrorCode VerLogin(string account, string pwd, string verCode)
        {
            // Encoding happens before any connection, so a null account, pwd or verCode throws
            // ArgumentNullException without touching the network.
            byte[] accountData = Encoding.UTF8.GetBytes(account);
            byte[] pwdData = Encoding.UTF8.GetBytes(pwd);
            byte[] vcData = Encoding.UTF8.GetBytes(verCode);
            CommandCode cmd = CommandCode.DataServerVerLogin;

            // No receive callback is given, so only the 10-byte result reply is read. The sizes
            // come from the encoded arrays, not the string lengths, so multi-byte characters are
            // counted correctly; for example, "数据" adds 6 bytes, not 2.
            ErrorCode retCode = SendCommand(cmd, accountData.Length + pwdData.Length + vcData.Length + 3, (stream) =>
            {
                // On the wire the fields appear as account, password and verification code, each
                // preceded by its own length byte.
                stream.WriteByte((byte)accountData.Length);
                stream.Write(accountData, 0, accountData.Length);
                stream.WriteByte((byte)pwdData.Length);
                stream.Write(pwdData, 0, pwdData.Length);
                stream.WriteByte((byte)vcData.Length);
                stream.Write(vcData, 0, vcData.Length);

            }, null);

            // Only Success starts the heartbeat timer. Any other code, or an exception thrown by
            // SendCommand, leaves heartbeats off.
            if (retCode == ErrorCode.Success)
            {
                StartKeepAlive();
            }
            return retCode;
        }

        /// <summary>
        /// On Success fileHandle holds the server-issued handle; on any other code it is 0. For the
        /// namespace "ns" the declared payload is 2 + 25 = 27 bytes.
        /// </summary>
        public ErrorCode CreateFile(string nameSpace, long serverID, long fileLength, long transaction, out long fileHandle)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);

            // Captured by the receive lambda. SendCommand calls that lambda synchronously before
            // returning, so the value is final when it is copied to fileHandle.
            long handle = 0;
            CommandCode cmd = CommandCode.CreateFile;
            // 25 = 1 namespace-length byte + serverID, fileLength and transaction at 8 bytes each;
            // a namespace over 255 UTF-8 bytes breaks the length prefix.
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 25, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileLength), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(transaction), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    byte[] data = new byte[8];
                    // On success the server's payload is an 8-byte file handle; on failure the
                    // handle stays 0.
                    Receive(stream, data);
                    handle = BitConverter.ToInt64(data, 0);
                }
            });

            fileHandle = handle;
            return retCode;
        }

        /// <summary>
        /// Sends the namespace, serverID and fileHandle and returns the file's length from an
        /// 8-byte reply. For "abc" the declared size is 3 + 17 = 20, and fileLength is 0 on any
        /// non-success code.
        /// </summary>
        public ErrorCode OpenFile(string nameSpace, long serverID, long fileHandle, out long fileLength)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);
            long length = 0;
            CommandCode cmd = CommandCode.OpenFile;
            // 17 = 1 namespace-length byte + serverID and fileHandle at 8 bytes each.
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 17, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    byte[] data = new byte[8];
                    Receive(stream, data);
                    length = BitConverter.ToInt64(data, 0);
                }
            });
            fileLength = length;
            return retCode;
        }

        /// <summary>
        /// The declared size includes the data: namespace "ns" with length 100 gives 2 + 33 + 100 =
        /// 135 bytes. No reply payload is read.
        /// </summary>
        public ErrorCode WriteFile(string nameSpace, long serverID, long fileHandle, long position, long length, byte[] data)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);
            // Debugger.Log posts the message only when a debugger is attached. The logged figure
            // is the same total that is passed to SendCommand.
            Debugger.Log(1, "", "写入文件,长度:" + (nsData.Length + 33 + length) + "\r\n");
            CommandCode cmd = CommandCode.WriteFile;

            // 33 = 1 length byte + four 8-byte fields (serverID, fileHandle, position, length),
            // followed by length data bytes. data must hold at least length bytes, and length must
            // fit in an int for the final write.
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 33 + length, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
                stream.Write(data, 0, (int)length);
            }, null);
            return retCode;
        }


        /// <summary>
        /// The callback receives the encryption stream right after the length field, so whatever it
        /// writes is encrypted as the data part of the frame.
        /// </summary>
        public ErrorCode WriteFile(string nameSpace, long serverID, long fileHandle, long position, long length, SendCommandCallback callback)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);
            Debugger.Log(1, "", "写入文件,长度:" + (nsData.Length + 33 + length) + "\r\n");
            CommandCode cmd = CommandCode.WriteFile;

            // Same frame as the array overload, but the callback must write exactly length bytes
            // after the fields, or the declared total will not match.
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 33 + length, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
                if (callback != null)
                    callback(stream);
            }, null);
            return retCode;
        }


        /// <summary>
        /// For the namespace "ns" only 2 + 33 = 35 bytes are declared, while the reply carries
        /// length bytes. length must also be a valid array size for the allocation on success.
        /// </summary>
        public ErrorCode ReadFile(string nameSpace, long serverID, long fileHandle, long position, long length, out byte[] data)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);
            byte[] recvData = null;
            CommandCode cmd = CommandCode.ReadFile;

            // The request carries no data, so its size is just 33. The data comes back in the
            // response.
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 33, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    // Exactly length bytes are read on success; if the server returns fewer,
                    // Receive throws. On failure data is left null.
                    recvData = new byte[length];
                    Receive(stream, recvData);
                }
            });
            data = recvData;
            return retCode;
        }

        /// <summary>
        /// The reply stream is passed straight to callback, which must not be null because it is
        /// called without a check.
        /// </summary>
        public ErrorCode ReadFile(string nameSpace, long serverID, long fileHandle, long position, long length, ReceiveResultCallback callback)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);
            CommandCode cmd = CommandCode.ReadFile;
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 33, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
            }, (stream, code) =>
            {
                // Unlike ReadGroupFile, the callback is invoked for every result code, and it must
                // read only the bytes the server declared.
                callback(stream, code);
            });
            return retCode;
        }

        /// <summary>
        /// Declares 1 + namespace + 24 bytes for serverID, fileHandle and transaction. Only the
        /// result code is read back.
        /// </summary>
        public ErrorCode DeleteFile(string nameSpace, long serverID, long fileHandle, long transaction)
        {
            byte[] nsData = System.Text.Encoding.UTF8.GetBytes(nameSpace);

            CommandCode cmd = CommandCode.DeleteFile;
            ErrorCode retCode = SendCommand(cmd, nsData.Length + 25, (stream) =>
            {
                stream.WriteByte((byte)nsData.Length);
                stream.Write(nsData, 0, nsData.Length);
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(transaction), 0, sizeof(long));
            }, null);

            return retCode;
        }

        /// <summary>
        /// sendTime is the whole 8-byte request. The callback receives the decoded time and state
        /// and runs inside SendCommand, before the return code reaches the caller.
        /// </summary>
        public ErrorCode GetDataServerState(long sendTime, Action<long, DataServerState> callback)
        {
            long time = 0;
            DataServerState state = DataServerState.Unknown;
            CommandCode cmd = CommandCode.GetDataServerState;

            // On success the reply is an 8-byte time followed by one state byte. The callback runs
            // even on failure, then with time 0 and Unknown.
            ErrorCode retCode = SendCommand(cmd, 8, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(sendTime), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    // The reader is not disposed, because disposing a BinaryReader also disposes
                    // the stream it wraps.
                    BinaryReader reader = new BinaryReader(stream);
                    time = reader.ReadInt64();
                    // The state is one byte cast to DataServerState without a range check, so a
                    // value outside the enum passes through as it is.
                    state = (DataServerState)reader.ReadByte();
                }
                if (callback != null)
                {
                    callback(time, state);
                }
            });
            return retCode;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Only stops the heartbeat timer. It sends no logout and leaves the owning UserClient
            // untouched.
            base.Dispose();
        }


        /// <summary>
        /// Identifies the file by groupID instead of a namespace. On Success fileHandle holds the
        /// 8-byte handle from the reply; otherwise it is 0.
        /// </summary>
        public ErrorCode CreateGroupFile(long groupID, long serverID, long fileLength, long transaction, out long fileHandle)
        {
            long handle = 0;
            CommandCode cmd = CommandCode.CreateGroupFile;
            // 32 = four 8-byte fields; group files carry no namespace string.
            ErrorCode retCode = SendCommand(cmd, 32, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileLength), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(transaction), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    byte[] data = new byte[8];
                    Receive(stream, data);
                    handle = BitConverter.ToInt64(data, 0);
                }
            });

            fileHandle = handle;
            return retCode;
        }

        /// <summary>
        /// Unlike CreateGroupFile, this request carries userID. fileLength is the 8-byte reply on
        /// Success and 0 otherwise.
        /// </summary>
        public ErrorCode OpenGroupFile(long groupID, long serverID, long userID, long fileHandle, out long fileLength)
        {
            long length = 0;
            CommandCode cmd = CommandCode.OpenGroupFile;
            // 32 = groupID, serverID, userID and fileHandle, 8 bytes each.
            ErrorCode retCode = SendCommand(cmd, 32, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(userID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    byte[] data = new byte[8];
                    Receive(stream, data);
                    length = BitConverter.ToInt64(data, 0);
                }
            });
            fileLength = length;
            return retCode;
        }

        /// <summary>
        /// Declares 40 + length bytes, so length 100 gives a total of 140. data must hold at least
        /// length bytes, and length must fit in an int for the final write.
        /// </summary>
        public ErrorCode WriteGroupFile(long groupID, long serverID, long fileHandle, long position, long length, byte[] data)
        {
            CommandCode cmd = CommandCode.WriteGroupFile;

            // 40 = five 8-byte fields before the data.
            ErrorCode retCode = SendCommand(cmd, 40 + length, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
                stream.Write(data, 0, (int)length);
            }, null);
            return retCode;
        }


        /// <summary>
        /// Writes the five fields and then hands the stream to callback, which must write exactly
        /// length bytes so the frame matches the declared 40 + length.
        /// </summary>
        public ErrorCode WriteGroupFile(long groupID, long serverID, long fileHandle, long position, long length, SendCommandCallback callback)
        {
            CommandCode cmd = CommandCode.WriteGroupFile;

            ErrorCode retCode = SendCommand(cmd, 40 + length, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
                if (callback != null)
                    callback(stream);
            }, null);
            return retCode;
        }


        /// <summary>
        /// Requests length bytes at position. On Success exactly that many are read into data,
        /// which stays null on any other code. The request itself is always 48 bytes.
        /// </summary>
        public ErrorCode ReadGroupFile(long groupID, long serverID, long userID, long fileHandle, long position, long length, out byte[] data)
        {
            byte[] recvData = null;
            CommandCode cmd = CommandCode.ReadGroupFile;

            // 48 = six 8-byte fields.
            ErrorCode retCode = SendCommand(cmd, 48, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(userID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    recvData = new byte[length];
                    Receive(stream, recvData);
                }
            });
            data = recvData;
            return retCode;
        }

        public ErrorCode ReadGroupFile(long groupID, long serverID, long userID, long fileHandle, long position, long length, ReceiveResultCallback callback)
        {
            CommandCode cmd = CommandCode.ReadGroupFile;
            // The callback is called only on success here, so on failure the caller sees just the
            // returned code.
            ErrorCode retCode = SendCommand(cmd, 48, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(userID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(position), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(length), 0, sizeof(long));
            }, (stream, code) =>
            {
                if (code == ErrorCode.Success)
                {
                    // callback is reached only on Success, but there it is called without a null
                    // check.
                    callback(stream, code);
                }
            });
            return retCode;
        }

        /// <summary>
        /// Unlike DeleteFile, this request includes userID. No reply payload is read.
        /// </summary>
        public ErrorCode DeleteGroupFile(long groupID, long serverID, long userID, long fileHandle, long transaction)
        {
            CommandCode cmd = CommandCode.DeleteGroupFile;
            // 40 = five 8-byte fields including the transaction.
            ErrorCode retCode = SendCommand(cmd, 40, (stream) =>
            {
                stream.Write(BitConverter.GetBytes(groupID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(serverID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(userID), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(fileHandle), 0, sizeof(long));
                stream.Write(BitConverter.GetBytes(transaction), 0, sizeof(long));
            }, null);

            return retCode;
        }
    }
}
