/*
 * Runs a simple request/response protocol over short-lived TCP connections to one server endpoint,
 * which the constructor resolves and probes once. Each SendCommand overload opens a new socket and
 * writes a fixed header holding the protocol version, session ID, command code and payload length.
 * It can then stream a payload through an EncryptionStream, read a result code and reply length,
 * raise CommandResultEvent, and hand the reply stream to a callback before closing the socket. A
 * keep-alive timer reuses SendCommand for heartbeats and clears the session and login flags when
 * the server answers with anything but success.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GPProtocol;
using GPCommon;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace GPClient
{
    /// <summary>
    /// 客户端基类，实现了基本的指令发送、收发数据加解密和Dispose逻辑等，不建议自我实现...
    /// </summary>
    abstract class ClientBase : IDisposable
    {
        /// <summary>
        /// Copied into the header at offset 2, where 32 bytes are reserved; a longer array makes
        /// CopyTo throw, and a shorter or null one leaves the remaining bytes at their zero-filled
        /// default.
        /// </summary>
        protected internal abstract byte[] SessionID { get; }
        /// <summary>
        /// The two-callback overload does not pass this instance to EncryptionStream; it builds a
        /// new UnsafeAesCodec from its KeyData for each stream.
        /// </summary>
        public abstract AesCodec AesCodec { get; }
        /// <summary>
        /// 协议版本
        /// </summary>
        protected ProtocolVersion ProtocolVersion { get; set; }
        /// <summary>
        /// 表示客户端是否成功登陆
        /// </summary>
        public bool IsLogged { get; protected set; }
        /// <summary>
        /// 表示服务器终点
        /// </summary>
        public IPEndPoint Remote { get; private set; }
        /// <summary>
        /// 发送超时
        /// </summary>
        public int SendTimeout { get; set; }
        /// <summary>
        /// 接收超时
        /// </summary>
        public int ReceiveTimeout { get; set; }

        public string Server { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Resolves the host and keeps the first address that accepts a probe connection; if every
        /// attempt fails, Remote holds the last address tried, and if resolution returns no
        /// addresses Remote stays null.
        /// </summary>
        public ClientBase(string server, int port)
        {
            ProtocolVersion = ProtocolVersion.Version1;
            Server = server;
            Port = port;
            // Timeouts are in milliseconds and are applied to every command socket, not to the
            // probe connection.
            SendTimeout = 20000;
            ReceiveTimeout = 20000;
            var addrList = Dns.GetHostAddresses(Server);
            foreach (var ip in addrList)
            {
                try
                {
                    Remote = new IPEndPoint(ip, Port);
                    // The probe socket is disposed immediately; it only selects which resolved
                    // address Remote keeps.
                    using (Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                    {
                        socket.Connect(Remote);
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failed address is reported to an attached debugger and the loop moves on
                    // to the next one.
                    Debugger.Log(1, "", e.ToString());
                }
            }
        }

        /// <summary>
        /// Loops until the whole buffer is filled, since one Receive may return fewer bytes; for a
        /// 10-byte buffer, reads of 4 and then 6 finish the loop, and a zero-byte read throws
        /// SocketException.
        /// </summary>
        internal void Receive(Socket socket, byte[] buffer)
        {
            int length = 0;
            while (length != buffer.Length)
            {
                int receiveLen = socket.Receive(buffer, length, buffer.Length - length, SocketFlags.None);
                if (receiveLen > 0) length += receiveLen;
                else throw new SocketException();
            }
        }

        /// <summary>
        /// Stream variant used by SendCommand on the NetworkStream; a Read of 0 means the peer
        /// closed before the buffer was filled.
        /// </summary>
        internal void Receive(Stream stream, byte[] buffer)
        {
            int length = 0;
            while (length != buffer.Length)
            {
                int receiveLen = stream.Read(buffer, length, buffer.Length - length);
                if (receiveLen > 0) length += receiveLen;
                else throw new SocketException();
            }
        }

        /// <summary>
        /// 发送指令公用方法
        /// </summary>
        /// <param name="cmd">指令代码</param>
        /// <param name="sendDataLength">发送的总数据长度</param>
        /// <param name="sendCallback">发送完指令头部数据后的回调</param>
        /// <returns></returns>
        protected ErrorCode SendCommand(CommandCode cmd, long sendDataLength, SendCommandCallback sendCallback)
        {
            // Header is 2+32+2+8 = 44 bytes: version at offset 0, session ID at 2, command at 34,
            // payload length at 36, all written by BitConverter in host byte order.
            Socket socket = null;
            try
            {
                //发送日志头
                byte[] buf = new byte[sizeof(ushort) + 32 + sizeof(ushort) + sizeof(long)];
                BitConverter.GetBytes((ushort)ProtocolVersion).CopyTo(buf, 0);
                if (SessionID != null)
                    SessionID.CopyTo(buf, sizeof(ushort));
                BitConverter.GetBytes((ushort)cmd).CopyTo(buf, sizeof(ushort) + 32);
                BitConverter.GetBytes(sendDataLength).CopyTo(buf, sizeof(ushort) + 32 + sizeof(ushort));
                
                //连接至服务器
                socket = new Socket(Remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.SendTimeout = SendTimeout;
                socket.ReceiveTimeout = ReceiveTimeout;
                socket.Connect(Remote);
                
                using (NetworkStream nstream = new NetworkStream(socket))
                {
                    // The header waits in this 1440-byte buffer until a flush, so it can go out
                    // together with the first payload bytes.
                    BufferedStream bstream = new BufferedStream(nstream, 1440);

                    //发送日志头
                    bstream.Write(buf, 0, buf.Length);

                    //调用发送方法
                    if (sendCallback != null)
                    {
                        // The callback must write the payload through this stream, which is given
                        // the declared length; Flush runs after it returns and before the reply is
                        // read.
                        EncryptionStream aesStream = new EncryptionStream(bstream, AesCodec, sendDataLength);
                        sendCallback(aesStream);
                        aesStream.Flush();
                    }
                    else
                    {
                        bstream.Flush();
                    }

                    //接收服务器结果码
                    byte[] codeBuffer = new byte[sizeof(ushort) + sizeof(long)];

                    // The reply is read from the NetworkStream directly: 10 bytes, a ushort result
                    // code then a long reply length, which this overload ignores.
                    Receive(nstream, codeBuffer);

                    //解析结果码
                    ErrorCode retCode = (ErrorCode)BitConverter.ToUInt16(codeBuffer, 0);

                    // Raised synchronously for every result code, including failures, before the
                    // code is returned.
                    if (CommandResultEvent != null)
                    {
                        CommandResultEvent(this, cmd, retCode);
                    }

                    return retCode;

                }
            }
            catch
            {
                // Exceptions from connecting, sending or receiving reach the caller; the finally
                // block still shuts down and closes the socket.
                throw;
            }
            finally
            {
                if (socket != null)
                {
                    try
                    {
                        // Shutdown errors are swallowed so that Close in the inner finally always
                        // runs.
                        if (socket.Connected) socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    finally
                    {
                        socket.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 发送指令公用方法
        /// </summary>
        /// <param name="cmd">指令代码</param>
        /// <param name="sendDataLength">发送的总数据长度</param>
        /// <param name="recvCallback">接收并成功解析服务器返回的结果码后的回调</param>
        /// <returns></returns>
        protected ErrorCode SendCommand(CommandCode cmd, long sendDataLength, ReceiveResultCallback recvCallback)
        {
            // Only the header is written here, flushed at once; the reply body is then read
            // through recvCallback.
            Socket socket = null;
            try
            {
                //发送日志头
                byte[] buf = new byte[sizeof(ushort) + 32 + sizeof(ushort) + sizeof(long)];
                BitConverter.GetBytes((ushort)ProtocolVersion).CopyTo(buf, 0);
                if (SessionID != null)
                    SessionID.CopyTo(buf, sizeof(ushort));
                BitConverter.GetBytes((ushort)cmd).CopyTo(buf, sizeof(ushort) + 32);
                BitConverter.GetBytes(sendDataLength).CopyTo(buf, sizeof(ushort) + 32 + sizeof(ushort));

                //连接至服务器
                socket = new Socket(Remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.SendTimeout = SendTimeout;
                socket.ReceiveTimeout = ReceiveTimeout;
                socket.Connect(Remote);

                using (NetworkStream nstream = new NetworkStream(socket))
                {
                    BufferedStream bstream = new BufferedStream(nstream, 1440);
                    //发送日志头
                    bstream.Write(buf, 0, buf.Length);
                    bstream.Flush();

                    //接收服务器结果码
                    byte[] codeBuffer = new byte[sizeof(ushort) + sizeof(long)];

                    Receive(nstream, codeBuffer);

                    //解析结果码
                    ErrorCode retCode = (ErrorCode)BitConverter.ToUInt16(codeBuffer, 0);

                    if (CommandResultEvent != null)
                    {
                        CommandResultEvent(this, cmd, retCode);
                    }

                    if (recvCallback != null)
                    {
                        // The reply length in bytes 2–9 of the result bounds the EncryptionStream;
                        // the callback must finish reading before returning, because the socket is
                        // closed in finally afterwards.
                        long recvDataLength = BitConverter.ToInt64(codeBuffer, sizeof(ushort));
                        EncryptionStream aesStream = new EncryptionStream(nstream, AesCodec, recvDataLength);
                        // Runs for every result code, so the callback receives retCode and must
                        // check it itself.
                        recvCallback(aesStream, retCode);
                    }
                    return retCode;

                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (socket != null)
                {
                    try
                    {
                        if (socket.Connected) socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    finally
                    {
                        socket.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 发送指令公用方法
        /// </summary>
        /// <param name="cmd">指令代码</param>
        /// <param name="sendDataLength">发送的总数据长度</param>
        /// <param name="sendCallback">发送完指令头部数据后的回调</param>
        /// <param name="recvCallback">接收并成功解析服务器返回的结果码后的回调</param>
        /// <returns></returns>
        protected ErrorCode SendCommand(CommandCode cmd, long sendDataLength, SendCommandCallback sendCallback, ReceiveResultCallback recvCallback)
        {
            // Combines both flows: the optional payload is sent first, then the result is read and
            // the optional reply is handed over on the same connection.
            Socket socket = null;
            try
            {
                //发送日志头
                byte[] buf = new byte[sizeof(ushort) + 32 + sizeof(ushort) + sizeof(long)];
                BitConverter.GetBytes((ushort)ProtocolVersion).CopyTo(buf, 0);
                if (SessionID != null)
                    SessionID.CopyTo(buf, sizeof(ushort));
                BitConverter.GetBytes((ushort)cmd).CopyTo(buf, sizeof(ushort) + 32);
                BitConverter.GetBytes(sendDataLength).CopyTo(buf, sizeof(ushort) + 32 + sizeof(ushort));

                //连接至服务器
                socket = new Socket(Remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.SendTimeout = SendTimeout;
                socket.ReceiveTimeout = ReceiveTimeout;
                socket.Connect(Remote);

                using (NetworkStream nstream = new NetworkStream(socket))
                {
                    BufferedStream bstream = new BufferedStream(nstream, 1440);

                    //发送日志头
                    bstream.Write(buf, 0, buf.Length);

                    //调用发送方法
                    if (sendCallback != null)
                    {
                        // Each stream gets its own UnsafeAesCodec built from KeyData, or a null
                        // codec when AesCodec is null.
                        EncryptionStream aesStream = new EncryptionStream(bstream, AesCodec == null ? null : new UnsafeAesCodec(AesCodec.KeyData), sendDataLength);
                        sendCallback(aesStream);
                        aesStream.Flush();
                    }
                    else
                    {
                        bstream.Flush();
                    }

                    //接收服务器结果码
                    byte[] codeBuffer = new byte[sizeof(ushort) + sizeof(long)];

                    Receive(nstream, codeBuffer);

                    //解析结果码
                    ErrorCode retCode = (ErrorCode)BitConverter.ToUInt16(codeBuffer, 0);

                    if (CommandResultEvent != null)
                    {
                        CommandResultEvent(this, cmd, retCode);
                    }

                    if (recvCallback != null)
                    {
                        long recvDataLength = BitConverter.ToInt64(codeBuffer, sizeof(ushort));
                        // The receive side also gets a new codec instance rather than sharing the
                        // one used for sending.
                        EncryptionStream aesStream = new EncryptionStream(nstream, AesCodec == null ? null : new UnsafeAesCodec(AesCodec.KeyData), recvDataLength);
                        recvCallback(aesStream, retCode);
                    }
                    return retCode;

                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (socket != null)
                {
                    try
                    {
                        if (socket.Connected) socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    finally
                    {
                        socket.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The timer first fires 120 s after the start, then every 120 s on a thread-pool thread,
        /// each time sending a zero-length heartbeat with no callbacks.
        /// </summary>
        protected void StartKeepAlive()
        {
            KeepAliveTimer = new Timer((args) =>
            {
                try
                {
                    ErrorCode code = SendCommand(CommandCode.HeartBeat, 0, null,null);
                    // Only a non-success reply ends the session here; exceptions such as timeouts
                    // are swallowed, so the timer keeps firing after network errors.
                    if (code != ErrorCode.Success)
                    {
                        IsSessionCreated = false;
                        IsLogged = false;
                        StopKeepAlive();
                    }
                }
                catch
                {

                }
            }, null, 120000, 120000);
        }

        /// <summary>
        /// Reads the property once into a local before disposing it, then clears it, so repeated
        /// calls do nothing.
        /// </summary>
        protected void StopKeepAlive()
        {
            Timer timer = KeepAliveTimer;
            if (timer != null)
            {
                timer.Dispose();
                KeepAliveTimer = null;
            }
        }

        protected Timer KeepAliveTimer { get; set; }

        /// <summary>
        /// Cleared by a failed heartbeat; the keep-alive code does not set it back to true.
        /// </summary>
        public bool IsSessionCreated { get; protected set; }

        /// <summary>
        /// 注销
        /// </summary>
        public virtual void Logout()
        {
            try
            {
                // The login flag is cleared and the timer stopped before the command is sent, so
                // the client counts as logged out even if sending fails; IsSessionCreated is left
                // unchanged.
                if (IsLogged)
                {
                    IsLogged = false;
                    StopKeepAlive();
                    SendCommand(CommandCode.Logout, 0, null, null);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {
            // Only the keep-alive timer is released; Dispose does not send Logout.
            StopKeepAlive();
        }

        /// <summary>
        /// Raised from inside SendCommand, so heartbeat results arrive on the timer's thread-pool
        /// thread.
        /// </summary>
        public event CommandResultSubscription CommandResultEvent;
    }
}
