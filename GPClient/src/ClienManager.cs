/*
 * Keeps one signed-in user's session and key material on top of a single UserClient and turns
 * plaintext requests into the encrypted byte layouts the server calls take. Login, or the QR-code
 * flow, recovers the account AES key with the password and then the RSA private key with that AES
 * key. Those two codecs then encrypt and decrypt server credentials, previews, friend remarks and
 * each group's keys. Server types, data servers and group server lists are cached by the Update
 * methods, and a DataClient per server type is created and logged in from those caches, so the
 * updates must run before group uploads or downloads. Group files are split over several data
 * servers by a seeded RandomSplit and moved on thread-pool work inside a server transaction that
 * is revoked whenever the task does not complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GPCommon;
using GPClient.Entity;
using GPClientCommon;
using GPClient.Message;
using System.IO;
using System.ComponentModel;
using GPProtocol;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using GPProtocol.Entity;
namespace GPClient
{
    /**
     * 客户端管理
     */
    public sealed class ClienManager : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created on first read of RootDirectory and then reused for the life of the manager.
        /// </summary>
        private DirectoryManager m_RootDirectory = null;
        /// <summary>
        /// Created on first read of SyncDirectory, with RootDirectory as its parent.
        /// </summary>
        private SyncDirectoryManager m_SyncDirectory = null;
        /// <summary>
        /// The one UserClient every request goes through; set in the constructor, passed to each
        /// DataClient and to the PublicKeyClient, and disposed in Dispose.
        /// </summary>
        private UserClient m_Client = null;
        /// <summary>
        /// Null until UpdatePublicKeyClient succeeds; each method that needs it creates it on first
        /// use and leaves it unchanged if that call fails.
        /// </summary>
        private PublicKeyClient m_PublicKeyClient = null;
        /// <summary>
        /// Account AES codec built by Login from the decrypted account key; the QR flow first sets
        /// it to a random session key and replaces it once the login result is Already. Null before
        /// either, so EncryptAesData and DecryptAesData need a completed login.
        /// </summary>
        private AesCodec AesDataCodec = null;
        /// <summary>
        /// RSA codec built from the user's decrypted private key after login; it wraps and unwraps
        /// every group's AES key and private key.
        /// </summary>
        private RsaCodec RsaDataCodec = null;
        /// <summary>
        /// Holds the SecureString passed to the last successful Login, read again by CreateCert;
        /// while it is null CreateCert returns NotLogged.
        /// </summary>
        private System.Security.SecureString Password = null;
        /// <summary>
        /// Set by CreateRegisterSession; Register throws while it is still null, which fixes the
        /// order of the two calls.
        /// </summary>
        private string RegisterEMail = null;
        /// <summary>
        /// Every known server type keyed by TypeID, including private types fetched one at a time
        /// by GetDataServerTypeInfoByTypeID; UpdateServerTypeList locks it while it fills all three
        /// type dictionaries.
        /// </summary>
        private SortedDictionary<long, DataServerTypeInfo> m_ServerTypeList = new SortedDictionary<long, DataServerTypeInfo>();
        /// <summary>
        /// Only the types whose IsPublic flag was set, ordered by TypeID;
        /// UpdateServerStateList(true) queries one state per entry.
        /// </summary>
        private SortedDictionary<long, DataServerTypeInfo> m_PublicServerTypeList = new SortedDictionary<long, DataServerTypeInfo>();
        /// <summary>
        /// Only the non-public types, ordered by TypeID; GetDomainDataServerSpace pairs its entries
        /// by position with the server's space list.
        /// </summary>
        private SortedDictionary<long, DataServerTypeInfo> m_PrivateServerTypeList = new SortedDictionary<long, DataServerTypeInfo>();
        /// <summary>
        /// Guards the rebuild of m_DataServerList; writers always build a new array and swap the
        /// reference rather than edit the array in place.
        /// </summary>
        private object m_DataServerListLock = new object();
        /// <summary>
        /// Null until UpdateDataServerList succeeds; CreateDataServerInfo reads its Length and
        /// UpdateDataClientList walks it, so both depend on that update having run.
        /// </summary>
        private ClientServerInfo[] m_DataServerList = null;
        /// <summary>
        /// One DataClient per server type ID, shared by personal and group servers; it is also the
        /// lock object for creating clients and logging them in.
        /// </summary>
        private SortedDictionary<long, DataClient> AllDataClient = new SortedDictionary<long, DataClient>();
        /// <summary>
        /// Per-group encrypted key records, filled by GetGroupKey on the first successful request
        /// for a group and reused afterwards without asking the server again.
        /// </summary>
        private Dictionary<long, ClientGroupKey> GroupKeyList = new Dictionary<long, ClientGroupKey>();
        /// <summary>
        /// Decrypted data-server list for each group, replaced wholesale by
        /// UpdateGroupDataServerList.
        /// </summary>
        private SortedDictionary<long, ClientServerInfo[]> GroupDataServerList = new SortedDictionary<long, ClientServerInfo[]>();
        /// <summary>
        /// For each group, the DataClient for each entry of that group's server list at the same
        /// index.
        /// </summary>
        private SortedDictionary<long, DataClient[]> GroupDataClientList = new SortedDictionary<long, DataClient[]>();

        /// <summary>
        /// Only creates the UserClient and relays its CommandResultEvent; login and list loading
        /// are separate calls.
        /// </summary>
        public ClienManager(string serverIP,ushort port)
        {
            m_Client = new UserClient(serverIP,port);
            m_Client.CommandResultEvent += new CommandResultSubscription(Client_CommandResultEvent);
        }

        /// <summary>
        /// Raised for command results from the UserClient, the PublicKeyClient and the DataClients
        /// created in UpdateDataClient, always with the manager as sender.
        /// </summary>
        public event CommandResultSubscription CommandResultEvent;

        /// <summary>
        /// Replaces the inner client with this manager as sender so subscribers see one source for
        /// every relayed result.
        /// </summary>
        private void Client_CommandResultEvent(object sender, CommandCode cmd, ErrorCode code)
        {
            if (this.CommandResultEvent != null) this.CommandResultEvent(this, cmd, code);
        }

        /// <summary>
        /// m_Client is assigned in the constructor, so these properties read the UserClient's
        /// values; the false, zero and null fallbacks cover only a null client.
        /// </summary>
        public bool IsLogged
        {
            get
            {
                if (m_Client != null) return m_Client.IsLogged;
                return false;
            }
        }
        public long UserID
        {
            get
            {
                if (m_Client != null) return m_Client.UserID;
                return 0;
            }
        }
        public string UserEmail
        {
            get
            {
                if (m_Client != null) return m_Client.UserEmail;
                return null;
            }
        }
        public bool SetCertPassword
        {
            get
            {
                if (m_Client != null) return m_Client.SetCertPassword;
                return false;
            }
        }
        public bool CanSendNotification
        {
            get
            {
                if (m_Client != null) return m_Client.CanSendNotification;
                return false;
            }
        }
        /// <summary>
        /// A DomainID of zero is what UpdatePrivateServerStateList treats as having no domain.
        /// </summary>
        public long DomainID
        {
            get
            {
                if (m_Client != null) return m_Client.DomainID;
                return 0;
            }
        }
        /// <summary>
        /// Built on first access with a null parent and ID 0; every later read returns that same
        /// instance.
        /// </summary>
        public DirectoryManager RootDirectory
        {
            get
            {
                if (m_RootDirectory == null) m_RootDirectory = new DirectoryManager(this, null, "根目录", 0);
                return m_RootDirectory;
            }
        }
        /// <summary>
        /// Reading RootDirectory here forces the root to exist first, so the sync directory always
        /// hangs under it; its ID is -2.
        /// </summary>
        public SyncDirectoryManager SyncDirectory
        {
            get
            {
                if (m_SyncDirectory == null) m_SyncDirectory = new SyncDirectoryManager(this, RootDirectory, "同步", -2);
                return m_SyncDirectory;
            }
        }

        /// <summary>
        /// Returns a copy of the values under the dictionary's lock, ordered by ascending TypeID,
        /// so callers can iterate while an update is running.
        /// </summary>
        public DataServerTypeInfo[] ServerTypeList
        {
            get
            {
                lock (m_ServerTypeList)
                {
                    return m_ServerTypeList.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Copy of the public types in TypeID order; UpdateServerStateList relies on this order to
        /// match its result slots to types.
        /// </summary>
        public DataServerTypeInfo[] PublicServerTypeList
        {
            get
            {
                lock (m_PublicServerTypeList)
                {
                    return m_PublicServerTypeList.Values.ToArray();
                }
            }
        }
        /// <summary>
        /// Copy of the private types in TypeID order; GetDomainDataServerSpace relies on this
        /// order.
        /// </summary>
        public DataServerTypeInfo[] PrivateServerTypeList
        {
            get
            {
                lock (m_PrivateServerTypeList)
                {
                    return m_PrivateServerTypeList.Values.ToArray();
                }
            }
        }
        /// <summary>
        /// Null until the first public state update; then one slot per public type in TypeID order,
        /// left null for a type whose query failed or had not finished within the wait.
        /// </summary>
        public DataServerStateInfo[] PublicServerStateList
        {
            get;
            private set;
        }
        /// <summary>
        /// Empty rather than null after an update when DomainID is zero; otherwise laid out like
        /// PublicServerStateList.
        /// </summary>
        public DataServerStateInfo[] PrivateServerStateList
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns the live array reference, null before UpdateDataServerList; a caller holding it
        /// keeps the old array after a later update swaps in a new one.
        /// </summary>
        public ClientServerInfo[] DataServerList
        {
            get
            {
                return m_DataServerList;
            }
        }
        /// <summary>
        /// Wraps the ciphertext in a memory stream, reads at most decryptLength bytes through an
        /// EncryptionStream in one Read call, and returns only the bytes that Read reported.
        /// Callers pass the plaintext length stored beside the ciphertext, never the ciphertext
        /// length.
        /// </summary>
        public byte[] DecryptData(ICryptographyCodec codec, byte[] data, long decryptLength)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                EncryptionStream cstream = new EncryptionStream(stream, codec, decryptLength);
                byte[] buffer = new byte[decryptLength];
                // A single Read call; the returned array is trimmed to len, so it can be shorter
                // than decryptLength.
                int len = cstream.Read(buffer, 0, buffer.Length);
                byte[] newBuffer = new byte[len];
                Array.Copy(buffer, 0, newBuffer, 0, len);
                return newBuffer;
            }
        }
        /// <summary>
        /// Uses the account AES codec, so it needs a completed login.
        /// </summary>
        public byte[] DecryptAesData(byte[] data, long decryptLength)
        {
            return DecryptData(AesDataCodec, data, decryptLength);
        }
        /// <summary>
        /// Uses the user's RSA codec, which is how group keys wrapped in CreateGroup are recovered.
        /// </summary>
        public byte[] DecryptRsaData(byte[] data, long decryptLength)
        {
            return DecryptData(RsaDataCodec, data, decryptLength);
        }
        /// <summary>
        /// Writes the whole input through an EncryptionStream into a memory stream and returns the
        /// collected bytes. Every caller keeps data.Length separately because decryption later
        /// needs that plaintext length.
        /// </summary>
        public byte[] EncryptData(ICryptographyCodec codec, byte[] data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                EncryptionStream cstream = new EncryptionStream(stream, codec, 0);
                cstream.Write(data, 0, data.Length);
                // Flush comes before ToArray so any output still held by the encryption stream
                // reaches the memory stream.
                cstream.Flush();
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Account AES counterpart of DecryptAesData; needs a completed login.
        /// </summary>
        public byte[] EncryptAesData(byte[] data)
        {
            return EncryptData(AesDataCodec, data);
        }
        public byte[] EncryptRsaData(byte[] data)
        {
            return EncryptData(RsaDataCodec, data);
        }
        /// <summary>
        /// Packs the credentials as [length byte][account][length byte][password], encrypts them
        /// with the account AES key, sends them with the plaintext length, and on success appends a
        /// matching entry to the cached list. For account "ab" and password "xyz" the plain buffer
        /// is 7 bytes: 02 a b 03 x y z.
        /// </summary>
        public ErrorCode CreateDataServerInfo(long serverTypeID, string account, string password, out long serverID)
        {
            // Null becomes empty so its length prefix is zero; Encoding.GetBytes would throw on a
            // null string.
            if (account == null) account = "";
            if (password == null) password = "";
            byte[] account_data = Encoding.UTF8.GetBytes(account);
            byte[] password_data = Encoding.UTF8.GetBytes(password);
            // Each field costs its bytes plus one length byte; a length prefix is one byte, so
            // each field is expected to fit in 255 UTF-8 bytes.
            byte[] encryptedData = new byte[account_data.Length + password_data.Length + 2];
            // The plaintext length is taken before encryption; the server stores it so
            // UpdateDataServerList can pass it to DecryptAesData.
            ushort encryptedDataLength = (ushort)encryptedData.Length;
            int index = 0;

            // Same layout that UpdateDataServerList parses and that CreateGroup builds for group
            // servers.
            encryptedData[index] = (byte)account_data.Length;
            index++;
            account_data.CopyTo(encryptedData, index);
            index += account_data.Length;
            encryptedData[index] = (byte)password_data.Length;
            index++;
            password_data.CopyTo(encryptedData, index);
            index += password_data.Length;
            encryptedData = EncryptAesData(encryptedData);

            // serverID is filled by the server; the local list is only touched when the call
            // succeeded.
            ErrorCode result = m_Client.CreateDataServerInfo(serverTypeID, encryptedDataLength, encryptedData, out serverID);
            if (result == ErrorCode.NoneError)
            {
                lock (m_DataServerListLock)
                {
                    // Copies into a one-longer array and swaps the reference; this reads
                    // m_DataServerList.Length, so the list must have been loaded first.
                    ClientServerInfo[] serverList = new ClientServerInfo[m_DataServerList.Length + 1];
                    m_DataServerList.CopyTo(serverList, 0);

                    ClientServerInfo info = new ClientServerInfo();
                    info.ServerID = serverID;
                    info.NewServerID = 0;
                    // Resolves the type from the cache or by asking the server; the assertion only
                    // runs in debug builds.
                    info.ServerType = GetDataServerTypeInfoByTypeID(serverTypeID);
                    Debug.Assert(info.ServerType != null, "GetDataServerTypeInfoByTypeID(" + serverTypeID + ")=" + info.ServerType);
                    // Uses local client time, whereas entries from UpdateDataServerList carry the
                    // server's CreationTime.
                    info.CreationTime = DateTime.Now;
                    info.Account = account;
                    // The plain account and password are kept in the cached entry so
                    // UpdateDataClient can log in with them.
                    info.Password = password;
                    serverList[serverList.Length - 1] = info;
                    m_DataServerList = serverList;
                }
            }
            return result;
        }
        public ErrorCode UpdatePublicServerStateList()
        {
            // Refreshes PublicServerStateList using the cached public types.
            return UpdateServerStateList(true);
        }
        public ErrorCode UpdatePrivateServerStateList()
        {
            // Without a domain there is nothing to query, so the list becomes empty and no request
            // is made.
            if (DomainID != 0)
            {
                return UpdateServerStateList(false);
            }
            else
            {
                PrivateServerStateList = new DataServerStateInfo[0];
                return ErrorCode.NoneError;
            }
        }
        /// <summary>
        /// Asks the server for each type's state on its own thread and waits up to three seconds
        /// for all answers. Each thread writes only its own slot, so the arrays need no lock; the
        /// shared counter is guarded, and the thread that brings it to the type count sets the
        /// event. The array is published even after a timeout, and per-type error codes stay in
        /// resultList: the method returns NoneError once a round has run.
        /// </summary>
        private ErrorCode UpdateServerStateList(bool isPublic)
        {
            // Returns NotLogged before any thread is started.
            if (!m_Client.IsLogged) return ErrorCode.NotLogged;
            DataServerTypeInfo[] typeList = isPublic ? PublicServerTypeList : PrivateServerTypeList;
            // An empty type list throws, so UpdateServerTypeList must have loaded at least one
            // type of the requested kind first.
            if (typeList.Length == 0) throw new Exception("ServerTypeList is null");
            Thread[] ThreadList = new Thread[typeList.Length];
            AutoResetEvent reset = new AutoResetEvent(false);
            DataServerStateInfo[] list = new DataServerStateInfo[typeList.Length];
            ErrorCode[] resultList = new ErrorCode[typeList.Length];
            object syncObject = new object();
            int count = 0;
            for (int i = 0; i < typeList.Length; i++)
            {
                ThreadList[i] = new Thread(
                    new ParameterizedThreadStart(delegate(object o)
                    {
                        // The index comes through Start(i) rather than the captured loop variable,
                        // because a C# for-loop variable is shared by all iterations and a closure
                        // would see later values.
                        int index = (int)o;
                        DataServerStateInfo state;
                        resultList[index] = m_Client.GetDataServerStateByTypeID(typeList[index].TypeID, out state);
                        if (resultList[index] == ErrorCode.NoneError)
                        {
                            list[index] = state;
                        }
                        // The increment and the comparison happen under one lock, so exactly one
                        // thread sees the final count and signals.
                        lock (syncObject)
                        {
                            count++;
                            if (count == typeList.Length)
                            {
                                reset.Set();
                            }
                        }
                    }
                    )
                    );
                ThreadList[i].Start(i);
            }
            // Three-second budget for the whole round; when it expires, threads still in the
            // Running state are stopped and their slots stay null.
            if (!reset.WaitOne(3000))
            {
                for (int i = 0; i < typeList.Length; i++)
                {
                    if (ThreadList[i].ThreadState == System.Threading.ThreadState.Running)
                    {
                        ThreadList[i].Abort();
                    }
                }
            }
            // The whole array replaces the previous list in one assignment, so readers never see a
            // partly filled mix of old and new states.
            if (isPublic)
            {
                PublicServerStateList = list;
            }
            else
            {
                PrivateServerStateList = list;
            }
            return ErrorCode.NoneError;
        }
        /// <summary>
        /// Merges the server's type list into the three dictionaries by TypeID: existing entries
        /// are overwritten and types missing from the response keep their old entries. Returns
        /// NotLogged without a request when there is no session.
        /// </summary>
        public ErrorCode UpdateServerTypeList()
        {
            if (!m_Client.IsLogged) return ErrorCode.NotLogged;
            DataServerTypeInfo[] typeList;
            ErrorCode result = m_Client.GetServerTypeList(out typeList);
            if (result == ErrorCode.NoneError)
            {
                lock (m_ServerTypeList)
                {
                    foreach (DataServerTypeInfo item in typeList)
                    {
                        // Every type goes into the full list, and also into the public or the
                        // private list according to IsPublic.
                        m_ServerTypeList[item.TypeID] = item;
                        if (item.IsPublic)
                        {
                            m_PublicServerTypeList[item.TypeID] = item;
                        }
                        else
                        {
                            m_PrivateServerTypeList[item.TypeID] = item;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Asks the main server for the public-key server address and builds a new PublicKeyClient
        /// over the same UserClient, relaying its results. On failure the previous
        /// m_PublicKeyClient stays in place and the error is returned.
        /// </summary>
        internal ErrorCode UpdatePublicKeyClient()
        {
            string ip;
            ushort port;
            ErrorCode result = m_Client.GetPublicKeyServerInfo(out ip, out port);
            if (result == ErrorCode.NoneError)
            {
                m_PublicKeyClient = new PublicKeyClient(m_Client, ip, port);
                m_PublicKeyClient.CommandResultEvent += new CommandResultSubscription(Client_CommandResultEvent);
            }
            return result;
        }
        /// <summary>
        /// Linear scan over the current array reference; returns null when the list was never
        /// loaded or no entry has that ServerID.
        /// </summary>
        internal ClientServerInfo GetDataClientServerInfoByID(long id)
        {
            ClientServerInfo[] infos = m_DataServerList;
            if (infos != null)
            {
                foreach (var item in infos)
                {
                    if (item.ServerID == id) return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks in the type cache first and only asks the server on a miss, caching what comes
        /// back. The server's error code is not returned; the result is null when the server gave
        /// no type, and a fetched type goes only into m_ServerTypeList, not the public or private
        /// lists.
        /// </summary>
        private DataServerTypeInfo GetDataServerTypeInfoByTypeID(long id)
        {
            DataServerTypeInfo typeInfo;
            lock (m_ServerTypeList)
            {
                if (m_ServerTypeList.TryGetValue(id, out typeInfo))
                {
                    return typeInfo;
                }
            }
            m_Client.GetPrivateServerTypeInfo(id, out typeInfo);
            if (typeInfo != null)
            {
                lock (m_ServerTypeList)
                {
                    m_ServerTypeList[id] = typeInfo;
                }
            }
            return typeInfo;
        }
        /// <summary>
        /// Fetches every encrypted server entry, decrypts its credentials with the account AES key,
        /// and replaces m_DataServerList with the new array. The lock is held through decryption
        /// and any type lookups the loop makes, so a concurrent CreateDataServerInfo waits until
        /// the whole list is rebuilt.
        /// </summary>
        public ErrorCode UpdateDataServerList()
        {
            EncryptedServerInfo[] encryptedServerList;
            ErrorCode result = m_Client.GetAllDataServerList(out encryptedServerList);
            ClientServerInfo[] decryptedServerList = null;
            if (result == ErrorCode.NoneError)
            {
                lock (m_DataServerListLock)
                {
                    decryptedServerList = new ClientServerInfo[encryptedServerList.Length];
                    for (int i = 0; i < encryptedServerList.Length; i++)
                    {
                        EncryptedServerInfo encryptedInfo = encryptedServerList[i];
                        ClientServerInfo decryptedInfo = new ClientServerInfo();
                        decryptedInfo.ServerID = encryptedInfo.ServerID;
                        decryptedInfo.NewServerID = encryptedInfo.NewServerID;
                        decryptedInfo.ServerType = GetDataServerTypeInfoByTypeID(encryptedInfo.ServerTypeID);
                        Debug.Assert(decryptedInfo.ServerType != null, "GetDataServerTypeInfoByTypeID(" + encryptedInfo.ServerTypeID + ")=" + decryptedInfo.ServerType);
                        decryptedInfo.CreationTime = encryptedInfo.CreationTime;
                        // An entry stored with no credential blob keeps Account and Password null.
                        if (encryptedInfo.EncryptedDataLength != 0)
                        {
                            // Reverses the CreateDataServerInfo layout: the blob 02 a b 03 x y z
                            // gives Account "ab" and Password "xyz".
                            byte[] decryptedData = DecryptAesData(encryptedInfo.EncryptedData, encryptedInfo.EncryptedDataLength);
                            int index = 0;
                            int len = decryptedData[index];
                            index++;
                            decryptedInfo.Account = Encoding.UTF8.GetString(decryptedData, index, len);
                            index += len;
                            len = decryptedData[index];
                            index++;
                            decryptedInfo.Password = Encoding.UTF8.GetString(decryptedData, index, len);
                        }
                        decryptedServerList[i] = decryptedInfo;
                    }
                    m_DataServerList = decryptedServerList;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the current cached list, so UpdateDataServerList must have succeeded first.
        /// </summary>
        internal ErrorCode UpdateDataClientList()
        {
            return UpdateDataClientList(m_DataServerList);
        }
        /// <summary>
        /// Finds or creates the DataClient for the entry's server type and logs it in with the
        /// stored credentials when it is not already logged in. All servers of one type share one
        /// client, so only the first entry of a type performs the login. Monitor locks are
        /// re-entrant, so this also runs inside UpdateDataClientList's lock.
        /// </summary>
        internal ErrorCode UpdateDataClient(ClientServerInfo info)
        {
            lock (AllDataClient)
            {
                DataClient dataClient = GetDataClientByServerTypeID(info.ServerType.TypeID);
                if (dataClient == null)
                {
                    dataClient = new DataClient(m_Client, info.ServerType);
                    dataClient.CommandResultEvent += new CommandResultSubscription(Client_CommandResultEvent);
                    // The new client is registered before its login, so a failed login still
                    // leaves it cached and a later call retries only the login.
                    AllDataClient[info.ServerType.TypeID] = dataClient;
                }
                if (!dataClient.IsLogged)
                {
                    ErrorCode result = dataClient.VerLogin(info.Account, info.Password, "");
                    if (result != ErrorCode.NoneError)
                    {
                        return result;
                    }
                }
            }
            return ErrorCode.NoneError;
        }
        /// <summary>
        /// Stops at the first entry that fails and returns that code; clients created or logged in
        /// for earlier entries stay as they are.
        /// </summary>
        internal ErrorCode UpdateDataClientList(ClientServerInfo[] serverList)
        {
            lock (AllDataClient)
            {
                for (int i = 0; i < serverList.Length; i++)
                {
                    ErrorCode result = UpdateDataClient(serverList[i]);
                    if (result != ErrorCode.NoneError)
                    {
                        return result;
                    }
                }
                return ErrorCode.NoneError;
            }
        }
        /// <summary>
        /// Returns null when no client has been created for that type yet.
        /// </summary>
        internal DataClient GetDataClientByServerTypeID(long typeID)
        {
            lock (AllDataClient)
            {
                DataClient dataClient;
                AllDataClient.TryGetValue(typeID, out dataClient);
                return dataClient;
            }
        }
        /// <summary>
        /// Starts a login session for the account; the out bytes are the image the server returns
        /// for that session.
        /// </summary>
        public ErrorCode CreateLoginSession(string account, out byte[] img)
        {
            return m_Client.CreateSession(account, out img);
        }
        /// <summary>
        /// Sends the MD5 of the password to log in, then uses the plaintext password as an AES key
        /// to decrypt the server's encrypted account key, which becomes AesDataCodec; that key in
        /// turn decrypts the RSA private key. The BSTR copy is zeroed and freed in the finally
        /// whatever happens.
        /// </summary>
        public ErrorCode Login(System.Security.SecureString pwd, string verCode,string deviceID, bool force)
        {
            IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(pwd);
            try
            {
                string password = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                string md5Password = MD5Convert.MD5String(password, true);
                ErrorCode result = m_Client.Login(md5Password, verCode, ClientType.WindowsPC, deviceID, force);
                if (result == ErrorCode.NoneError)
                {
                    // Stores the caller's SecureString reference itself, so CreateCert later reads
                    // whatever that object holds then.
                    Password = pwd;
                    AesCodec codec = new AesCodec(password);
                    byte[] buff = DecryptData(codec, m_Client.EncryptedKey, m_Client.EncryptedKeyLength);
                    AesDataCodec = new AesCodec(buff);

                    byte[] privateKey;
                    ushort privateKeyLength;
                    // A failure here becomes the method's result even though the session is logged
                    // in and AesDataCodec is already set.
                    result = m_Client.GetPrivateKey(out privateKey, out privateKeyLength);
                    if (result == ErrorCode.NoneError)
                    {
                        privateKey = DecryptData(AesDataCodec, privateKey, privateKeyLength);
                        // The decrypted private key is used with a 2048-bit RSA codec, matching
                        // the key length generated at registration.
                        RsaDataCodec = new RsaCodec(DataCodecKeyLength.Length2048, privateKey);
                    }
                }
                return result;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
            }
        }
        /// <summary>
        /// Remembers the email for Register, which needs it and refuses to run without it.
        /// </summary>
        public ErrorCode CreateRegisterSession(string email, out byte[] img)
        {
            RegisterEMail = email;
            return m_Client.VerEMail(email, out img);
        }
        /// <summary>
        /// Generates the user's RSA key pair, wraps the private key with a random key that is
        /// itself wrapped with the password, registers, and stores the public key, all inside one
        /// transaction. Any non-NoneError result revokes the transaction in the finally, so a
        /// failed public-key upload also undoes the registration.
        /// </summary>
        public ErrorCode Register(string emailVerCode, System.Security.SecureString pwd, string hint, string verCode, string actCode, out long userID)
        {
            if (RegisterEMail == null) throw new Exception("Not create session");

            // The email verification code becomes the session AES key and is installed before any
            // request this method makes.
            AesCodec aesCodec = new AesCodec(emailVerCode);
            m_Client.SetAesCodec(aesCodec);

            long transactionID;
            ErrorCode result = m_Client.CreateTransaction(1, out transactionID);
            if (result != ErrorCode.NoneError)
            {
                // The out parameter must be assigned before the early return.
                userID = 0;
                return result;
            }
            try
            {
                RsaCodec codec = new RsaCodec(DataCodecKeyLength.Length2048);
                byte[] privateKey = codec.ExportKey(true);
                byte[] publicKey = codec.ExportKey(false);
                // The BSTR is freed by the inner finally as soon as the registration request is
                // done, before the public-key step.
                IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(pwd);
                try
                {
                    string password = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                    string md5Pwd = MD5Convert.MD5String(password, true);
                    // A random GUID rendered as hex text is the key pass; it becomes the account
                    // AES key that Login later recovers with the password and uses for the private
                    // key and all account AES data.
                    byte[] keyPassBytes = Guid.NewGuid().ToByteArray();
                    byte[] keyPassHexBytes = System.Text.Encoding.UTF8.GetBytes(MD5Convert.ArrayToHexString(keyPassBytes, false));
                    byte keyPassHexBytesLength = (byte)keyPassHexBytes.Length;
                    // Both plaintext lengths are recorded before encryption, because the encrypted
                    // arrays replace the plain ones in the next two steps.
                    ushort privateKeyLength = (ushort)privateKey.Length;

                    privateKey = EncryptData(new AesCodec(keyPassHexBytes),privateKey);
                    // Wrapping the key pass with the password is what lets ChangePassword
                    // re-encrypt only this small key instead of the private key.
                    keyPassHexBytes = EncryptData(new AesCodec(password), keyPassHexBytes);

                    result = m_Client.Register(RegisterEMail, emailVerCode, md5Pwd, hint, keyPassHexBytesLength, keyPassHexBytes, privateKeyLength, privateKey, verCode, actCode, transactionID, out userID);
                    // Returning here still runs the inner finally that frees the BSTR and the
                    // outer finally that revokes the transaction.
                    if (result != ErrorCode.NoneError) return result;
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
                }
                // Creates the public-key client on first use; a failure returns early and the
                // finally revokes the transaction.
                if (m_PublicKeyClient == null)
                {
                    result = UpdatePublicKeyClient();
                    if (result != ErrorCode.NoneError) return result;
                }
                // The public key is stored under the same transaction ID, so it only takes effect
                // together with the account.
                result = m_PublicKeyClient.CreateUserPublicKey(publicKey, transactionID);
                if (result != ErrorCode.NoneError) return result;
                long completed, unfinished;
                // completed and unfinished come back from the server and are not looked at here;
                // the result code decides.
                result = m_Client.SubmitTransaction(transactionID, out completed, out unfinished);
                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Revokes whenever the final result code is an error.
                if (result != ErrorCode.NoneError) m_Client.RevokeTransaction(transactionID);
            }
        }

        public ErrorCode GetHint(string account)
        {
            return m_Client.GetHint(account);
        }

        /// <summary>
        /// sum and used come straight from the server.
        /// </summary>
        public ErrorCode GetUsedSpace(out long sum, out long used)
        {
            return m_Client.GetUsedSpace(out sum, out used);
        }

        /// <summary>
        /// Only ends the UserClient session; cached codecs, lists and DataClients are left as they
        /// are.
        /// </summary>
        public void Logout()
        {
            m_Client.Logout();
        }

        public ErrorCode GetVerCode(out byte[] verCode)
        {
            return m_Client.GetVerCode(out verCode);
        }

        public ErrorCode CheckVerCode(string verCode)
        {
            return m_Client.CheckVerCode(verCode);
        }

        /// <summary>
        /// Decrypts the stored account key with the old password and re-encrypts it with the new
        /// one, then sends both password hashes, the new wrapped key and the key's plain length.
        /// Only the wrapper changes, so everything encrypted with the account key stays readable.
        /// </summary>
        public ErrorCode ChangePassword(string pwd, string newPwd, string hint)
        {
            UnsafeAesCodec codec = new UnsafeAesCodec(pwd);
            byte[] key = DecryptData(codec, m_Client.EncryptedKey, m_Client.EncryptedKeyLength);
            UnsafeAesCodec codec_new = new UnsafeAesCodec(newPwd);
            byte[] encryptedKey = EncryptData(codec_new, key);
            return m_Client.ChangePassword(MD5Convert.MD5String(pwd, true), MD5Convert.MD5String(newPwd, true), hint, encryptedKey, (byte)key.Length);
        }
        /// <summary>
        /// Exposes the UserClient transaction calls inside the assembly so several requests can
        /// commit or roll back together.
        /// </summary>
        internal ErrorCode CreateTransaction(long sum, out long transactionID)
        {
            return m_Client.CreateTransaction(sum, out transactionID);
        }
        internal ErrorCode RevokeTransaction(long transactionID)
        {
            return m_Client.RevokeTransaction(transactionID);
        }
        internal ErrorCode SubmitTransaction(long transactionID, out long completed, out long unfinished)
        {
            return m_Client.SubmitTransaction(transactionID, out completed, out unfinished);
        }

        /// <summary>
        /// Callers pass names and data already encrypted plus their plaintext lengths; this layer
        /// adds no encryption.
        /// </summary>
        internal ErrorCode CreateFileInfo(string nameSpace, long folderID, byte fileNameLength, byte[] encryptedFileName, ushort dataLength, byte[] encryptedData, long transaction, out long fileID)
        {
            return m_Client.CreateFileInfo(nameSpace, folderID, fileNameLength, encryptedFileName, dataLength, encryptedData, transaction, out fileID);
        }

        internal ErrorCode DeleteFileInfo(string nameSpace, long fileID, long transaction)
        {
            return m_Client.DeleteFileInfo(nameSpace, fileID, transaction);
        }

        /// <summary>
        /// sub is passed through to the server with the folder ID.
        /// </summary>
        internal ErrorCode GetFileInfoList(string nameSpace, long folderID, bool sub, out EncryptedFileInfo[] fileList)
        {
            return m_Client.GetFileInfoList(nameSpace, folderID, sub, out fileList);
        }
        internal ErrorCode RenameFile(string nameSpace, long fileID, byte encryptedFileNameLength, byte[] encryptedFileName)
        {
            return m_Client.RenameFile(nameSpace, fileID, encryptedFileNameLength, encryptedFileName);
        }
        internal ErrorCode MoveFile(string nameSpace, long fileID, long newFolderID, byte fileNameLength, byte[] encryptedNewFileName)
        {
            return m_Client.MoveFile(nameSpace, fileID, newFolderID, fileNameLength, encryptedNewFileName);
        }
        internal ErrorCode CreateFolderInfo(string nameSpace, long parentFolderID, byte folderNameLength, byte[] encryptedFolderName, out long folderID)
        {
            return m_Client.CreateFolderInfo(nameSpace, parentFolderID, folderNameLength, encryptedFolderName, out folderID);
        }
        internal ErrorCode DeleteFolderInfo(string nameSpace, long folderID, long transactionID)
        {
            return m_Client.DeleteFolderInfo(nameSpace, folderID, transactionID);
        }
        internal ErrorCode GetFolderInfoList(string nameSpace, long folderID, bool sub, out EncryptedFolderInfo[] folderList)
        {
            return m_Client.GetFolderInfoList(nameSpace, folderID, sub, out folderList);
        }
        internal ErrorCode RenameFolder(string nameSpace, long folderID, byte encryptedFolderNameLength, byte[] encryptedFolderName)
        {
            return m_Client.RenameFolder(nameSpace, folderID, encryptedFolderNameLength, encryptedFolderName);
        }
        internal ErrorCode MoveFolder(string nameSpace, long originalFolderID, long targetFolderID, byte folderNameLength, byte[] encryptedNewFolderName)
        {
            return m_Client.MoveFolder(nameSpace, originalFolderID, targetFolderID, folderNameLength, encryptedNewFolderName);
        }
        /// <summary>
        /// The overload without an ID passes 0 for userID.
        /// </summary>
        public ErrorCode GetUserInfo(long userID, out ClientUserInfo userInfo)
        {
            return m_Client.GetUserInfo(userID, out userInfo);
        }
        public ErrorCode GetUserInfo(out ClientUserInfo userInfo)
        {
            return m_Client.GetUserInfo(0, out userInfo);
        }

        public ErrorCode SetUserInfo(ClientUserInfo userInfo)
        {
            return m_Client.SetUserInfo(userInfo);
        }
        /// <summary>
        /// Rejects images larger than 1 MiB before any request: 1048576 bytes passes, 1048577
        /// returns UserPictureDataLengthTooLarge.
        /// </summary>
        public ErrorCode SetHeadPortrait(byte[] image)
        {
            if (image.Length > 1024 * 1024) return ErrorCode.UserPictureDataLengthTooLarge;
            return m_Client.SetHeadPortrait(image);
        }

        public ErrorCode GetHeadPortrait(long userId, PreviewType type, out byte[] image)
        {
            return m_Client.GetHeadPortrait(userId, type, out image);
        }
        /// <summary>
        /// Passes 0 as the user ID, as the other no-ID overloads do.
        /// </summary>
        public ErrorCode GetHeadPortrait(PreviewType type, out byte[] image)
        {
            return m_Client.GetHeadPortrait(0, type, out image);
        }

        public ErrorCode GetHeadPortraitChangeTime(long userID, out DateTime dateTime)
        {
            return m_Client.GetHeadPortraitChangeTime(userID, out dateTime);
        }
        public ErrorCode GetHeadPortraitChangeTime(out DateTime dateTime)
        {
            return m_Client.GetHeadPortraitChangeTime(out dateTime);
        }
        /// <summary>
        /// Packs [length byte][password][length byte][account AES key], encrypts it with a fresh
        /// random hex key, prefixes the plaintext length as a ushort, and sends it to the server.
        /// The returned CertInfo holds the server's certificate data and that random key, which
        /// ImportCert needs to unpack it later.
        /// </summary>
        public ErrorCode CreateCert(out CertInfo cert)
        {
            if (Password == null)
            {
                cert = null;
                return ErrorCode.NotLogged;
            }
            // Needs both the password and AesDataCodec from a successful Login; the null check
            // covers only the password.
            IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(Password);
            try
            {
                string password = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                // Example: a 6-byte password and a 32-byte key give 1 + 6 + 1 + 32 = 40 bytes.
                byte[] buff = new byte[passwordBytes.Length + 1 + AesDataCodec.KeyData.Length + 1];
                int index = 0;
                buff[index] = (byte)passwordBytes.Length;
                index++;
                passwordBytes.CopyTo(buff, index);
                index += passwordBytes.Length;
                buff[index] = (byte)AesDataCodec.KeyData.Length;
                index++;
                AesDataCodec.KeyData.CopyTo(buff, index);

                byte[] keyPassBytes = Encoding.UTF8.GetBytes(MD5Convert.ArrayToHexString(Guid.NewGuid().ToByteArray(), false));
                byte[] encryptedData = EncryptData(new UnsafeAesCodec(keyPassBytes), buff);
                // Layout sent: two bytes of plaintext length in BitConverter byte order, then the
                // ciphertext; ImportCert reads the same layout back.
                byte[] requestData = new byte[encryptedData.Length + sizeof(ushort)];
                BitConverter.GetBytes((ushort)buff.Length).CopyTo(requestData, 0);
                encryptedData.CopyTo(requestData, sizeof(ushort));
                byte[] certData;
                ErrorCode result = m_Client.CreateCert(requestData, out certData);
                if (result != ErrorCode.NoneError)
                {
                    cert = null;
                    return result;
                }
                // The random key exists only in this returned object, so losing the CertInfo loses
                // the ability to unpack the certificate.
                cert = new CertInfo(null)
                {
                    Version = 0,
                    UserID = this.UserID,
                    UserEmail = this.UserEmail,
                    CertData = certData,
                    CertEncryptionKey = keyPassBytes
                };
                return result;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
            }
        }

        /// <summary>
        /// Sends the certificate data with the MD5 of the certificate password and gets back the
        /// packed blob CreateCert built. The blob is decrypted with the key stored in CertInfo, the
        /// account key is re-wrapped with the new password, the password is reset, and a normal
        /// Login follows. Both BSTRs are zeroed and freed in the finally.
        /// </summary>
        public ErrorCode ImportCert(CertInfo certInfo, System.Security.SecureString certPwd, System.Security.SecureString newPwd, string hint)
        {
            IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(certPwd);
            IntPtr bstr_new = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(newPwd);
            try
            {
                var certPassword = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                string md5CertPassword = MD5Convert.MD5String(certPassword, true);
                string newPassword = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr_new);
                string newMd5Password = MD5Convert.MD5String(newPassword, true);
                byte[] certData;
                ErrorCode result = m_Client.ImportCert(certInfo.CertData, md5CertPassword, out certData);
                if (result != ErrorCode.NoneError)
                {
                    return result;
                }
                int index = 0;
                // The first two bytes are the plaintext length; the ciphertext that follows has
                // the length Function.GetAesDataLength computes from it.
                int encryptDataLength = BitConverter.ToUInt16(certData, index);
                index += sizeof(ushort);
                byte[] encryptedData = new byte[Function.GetAesDataLength(encryptDataLength)];
                Array.Copy(certData, index, encryptedData, 0, encryptedData.Length);
                byte[] decryptedData = DecryptData(new AesCodec(certInfo.CertEncryptionKey), encryptedData, encryptDataLength);
                index = 0;
                // encryptDataLength is reused for each one-byte length prefix: first the
                // password's, then the key's.
                encryptDataLength = decryptedData[index];
                index++;
                byte[] passwordBytes = new byte[encryptDataLength];
                Array.Copy(decryptedData, index, passwordBytes, 0, encryptDataLength);
                index += encryptDataLength;
                encryptDataLength = decryptedData[index];
                index++;
                byte[] key = new byte[encryptDataLength];
                Array.Copy(decryptedData, index, key, 0, encryptDataLength);
                // The recovered account key is wrapped with the new password, as ChangePassword
                // does.
                byte[] encryptedKey = EncryptData(new AesCodec(newPassword), key);
                // The old-password hash is sent empty; the key's plain length is the second prefix
                // just parsed.
                result = m_Client.ChangePassword("", newMd5Password, hint, encryptedKey, (byte)encryptDataLength);
                if (result != ErrorCode.NoneError)
                {
                    return result;
                }
                // Logs in with the new password, an empty verification code and device ID, and
                // force off, which also rebuilds AesDataCodec and RsaDataCodec.
                return Login(newPwd, "", "", false);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr_new);
            }
        }

        /// <summary>
        /// A null certPwd is allowed: the old hash is sent as an empty string and its BSTR is never
        /// allocated, so it is freed only when it exists.
        /// </summary>
        public ErrorCode ModifyCertPasswrod(System.Security.SecureString certPwd, System.Security.SecureString newCertPwd)
        {
            IntPtr bstr = IntPtr.Zero;
            if (certPwd != null) bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(certPwd);
            IntPtr bstr_new = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(newCertPwd);
            try
            {
                string certPassword = "";
                string md5CertPassword = "";
                if (certPwd != null)
                {
                    certPassword = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                    md5CertPassword = MD5Convert.MD5String(certPassword, true);
                }
                string newCertPassword = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr_new);
                string newMd5CertPassword = MD5Convert.MD5String(newCertPassword, true);
                return m_Client.ModifyCertPasswrod(md5CertPassword, newMd5CertPassword);
            }
            finally
            {
                if (certPwd != null) System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr_new);
            }
        }

        /// <summary>
        /// Pairs the i-th space record from the server with the i-th private type in TypeID order.
        /// It throws when no private types are cached but the server returned records, and it
        /// relies on the server listing at most as many records as there are cached private types,
        /// in the same order.
        /// </summary>
        public ErrorCode GetDomainDataServerSpace(out ClientDomainSpaceInfo[] spaceList)
        {
            spaceList = null;
            if (!m_Client.IsLogged) return ErrorCode.NotLogged;
            DomainSpaceInfo[] infoList;
            ErrorCode result = m_Client.GetDomainDataServerSpace(out infoList);
            if (result == ErrorCode.NoneError)
            {
                DataServerTypeInfo[] privateTypeList = PrivateServerTypeList;
                if (privateTypeList.Length == 0 && infoList.Length != 0) throw new Exception("ServerTypeList is null");
                spaceList = new ClientDomainSpaceInfo[infoList.Length];
                for (int i = 0; i < spaceList.Length; i++)
                {
                    spaceList[i] =new ClientDomainSpaceInfo( infoList[i] , privateTypeList[i]);
                }
            }
            return result;
        }
        public ErrorCode GetBindingEmailVerCode(string newEmail)
        {
            return m_Client.GetBindingEmailVerCode(newEmail);
        }

        public ErrorCode ModifyBindingEmail(string oriEmailVerCode, string newEmailVerCode)
        {
            return m_Client.ModifyBindingEmail(oriEmailVerCode, newEmailVerCode);
        }

        internal ErrorCode GetFileInfo(long fileID, string nameSpace, out EncryptedFileInfo fileInfo)
        {
            return m_Client.GetFileInfo(fileID, nameSpace, out fileInfo);
        }

        /// <summary>
        /// Encrypts the preview with the account AES key and sends its plaintext length as a
        /// ushort, so previews are expected to stay under 65536 bytes.
        /// </summary>
        public ErrorCode CreateFilePreview(long fileID, string nameSpace, byte[] data)
        {
            ushort encryptedDataLength = (ushort)data.Length;
            byte[] encryptedData = EncryptAesData(data);
            return m_Client.CreateFilePreview(fileID,nameSpace,encryptedDataLength,encryptedData);
        }

        /// <summary>
        /// Decrypts with the plaintext length returned beside the ciphertext; data is null on any
        /// error.
        /// </summary>
        public ErrorCode GetFilePreview(long fileID, string nameSpace, out byte[] data)
        {
            ushort dataLength;
            byte[] encryptedData;
            ErrorCode result = m_Client.GetFilePreview(fileID, nameSpace, out dataLength, out encryptedData);
            if (result == ErrorCode.NoneError)
            {
                data = DecryptAesData(encryptedData, dataLength);
            }
            else
            {
                data = null;
            }
            return result;
        }

        /// <summary>
        /// Raw overload for callers that hold the key themselves, such as group previews.
        /// </summary>
        public ErrorCode GetFilePreview(long fileID, string nameSpace, out ushort dataLength, out byte[] encryptedData)
        {
            return m_Client.GetFilePreview(fileID, nameSpace, out dataLength, out encryptedData);
        }

        public ErrorCode UploadBug(string bugInfo)
        {
            // The text is sent as its UTF-8 bytes.
            return m_Client.UploadBug(Encoding.UTF8.GetBytes(bugInfo));
        }
        public ErrorCode UploadBug(byte[] bugInfo)
        {
            return m_Client.UploadBug(bugInfo);
        }

        /// <summary>
        /// On success replaces AesDataCodec with a fresh random AES codec and builds the QR text
        /// "LOGINCODE " plus the hex of: two zero bytes, the 32-byte session ID, [length][session
        /// AES key] and [length][new random key]. GetQRCodeLoginResult later uses that random key,
        /// so both calls belong to one session.
        /// </summary>
        public ErrorCode CreateQRCodeLoginSession(ClientType type, string deviceID, out byte[] verCodeData, out string qrString)
        {
            string str = null;
            ErrorCode result = m_Client.CreateQRCodeLoginSession(type, deviceID, out verCodeData);
            if (result == ErrorCode.NoneError)
            {
                AesDataCodec = new AesCodec(Function.BytesToHex(System.Guid.NewGuid().ToByteArray()));
                // Example: with two 32-byte keys the buffer is 2 + 32 + 1 + 32 + 1 + 32 = 100
                // bytes; SessionID is expected to be exactly 32 bytes to fill its slot.
                byte[] buffer = new byte[2 + 32 + 1 + m_Client.AesCodec.KeyData.Length + 1 + AesDataCodec.KeyData.Length];
                int index = 0;

                BitConverter.GetBytes((ushort)0).CopyTo(buffer, index);
                index += sizeof(ushort);

                m_Client.SessionID.CopyTo(buffer, index);
                index += 32;

                buffer[index] = (byte)m_Client.AesCodec.KeyData.Length;
                index++;
                m_Client.AesCodec.KeyData.CopyTo(buffer, index);
                index += m_Client.AesCodec.KeyData.Length;

                buffer[index] = (byte)AesDataCodec.KeyData.Length;
                index++;
                AesDataCodec.KeyData.CopyTo(buffer, index);
                index += AesDataCodec.KeyData.Length;


                str = "LOGINCODE " + Function.BytesToHex(buffer);
            }
            qrString = str;
            return result;
        }

        /// <summary>
        /// When the result is Already, the server's encrypted account key is decrypted with the
        /// temporary codec from CreateQRCodeLoginSession and replaces it, then the private key is
        /// loaded as in Login. A private-key failure leaves RsaDataCodec unchanged and is not
        /// reflected in the returned code.
        /// </summary>
        public ErrorCode GetQRCodeLoginResult(string verCode, out QRLoginResult qrLoginResult)
        {
            ErrorCode result = m_Client.GetQRCodeLoginResult(verCode, out qrLoginResult);
            if (result == ErrorCode.NoneError)
            {
                if (qrLoginResult == QRLoginResult.Already)
                {
                   
                    // This codec must still be the random one from CreateQRCodeLoginSession; a
                    // Login or another QR session in between would have replaced it.
                    byte[] buff = DecryptData(AesDataCodec, m_Client.EncryptedKey, m_Client.EncryptedKeyLength);
                    AesDataCodec = new AesCodec(buff);

                    byte[] encryptedPrivateKey;
                    ushort encryptedPrivateKeyLength;
                    ErrorCode keyResult = m_Client.GetPrivateKey(out encryptedPrivateKey, out encryptedPrivateKeyLength);
                    if (keyResult == ErrorCode.NoneError)
                    {
                        byte[] privateKey = DecryptData(AesDataCodec, encryptedPrivateKey, encryptedPrivateKeyLength);
                        RsaDataCodec = new RsaCodec(DataCodecKeyLength.Length2048, privateKey);
                    }
                }

            }
            return result;
        }

        public ErrorCode CancelQRCodeLoginSession()
        {
            return m_Client.CancelQRCodeLoginSession();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        /// <summary>
        /// Disposes the UserClient and, when it was created, the PublicKeyClient.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Client != null) m_Client.Dispose();
                if (m_PublicKeyClient != null) m_PublicKeyClient.Dispose();
                System.GC.SuppressFinalize(this);
            }
        }


        /// <summary>
        /// The trailing 0 and null are passed unchanged; the server's message ID and time come back
        /// through the out parameters.
        /// </summary>
        public ErrorCode SendGroupMessage(long groupID, ushort encryptedMessageLength, byte[] encryptedMessage, out long messageID, out uint messageTime)
        {
            return m_Client.SendGroupMessage(groupID, encryptedMessageLength, encryptedMessage, 0, null, out messageID, out messageTime);
        }

        public ErrorCode SendUserMessage(long userID,MessageType type, long groupID, ushort encryptedMessageLength, byte[] encryptedMessage)
        {
            long messageID;
            uint messageTime;
            // The message ID and time are received into locals and dropped; only the error code
            // reaches the caller.
            return m_Client.SendUserMessage(userID, type, groupID, encryptedMessageLength, encryptedMessage, 0, null, out messageID, out messageTime);
        }

        public ErrorCode SendFile(long userID, MessageType type, long groupID, ushort encryptedFileInfoLength, byte[] encryptedFileInfo,out long fileID)
        {
            return m_Client.SendFile(userID, type, groupID, encryptedFileInfoLength, encryptedFileInfo, out fileID);
        }

        public ErrorCode ReceiveFile(long userID, long fileID)
        {
            return m_Client.ReceiveFile(userID, fileID);
        }

        public ErrorCode RejectFile(long userID, long fileID)
        {
            return m_Client.RejectFile(userID, fileID);
        }
        /// <summary>
        /// 文件传输 - 发送
        /// </summary>
        public ErrorCode SendFileData(long userID, long fileID, long fileLength, byte[] fileData)
        {
            return m_Client.SendFileData(userID, fileID, fileLength, fileData);
        }
        /// <summary>
        /// 文件传输 - 发送 
        /// </summary>
        public ErrorCode SendFileData(long userID, long fileID, long fileLength, Stream fileStream)
        {
            return m_Client.SendFileData(userID, fileID, fileLength, fileStream);
        }
        /// <summary>
        /// 文件传输 - 接收
        /// </summary>
        public ErrorCode ReceiveFileData(long userID, long fileID, out byte[] fileData)
        {
            return m_Client.ReceiveFileData(userID, fileID, out fileData);
        }
        /// <summary>
        /// 文件传输 - 接收
        /// </summary>
        public ErrorCode ReceiveFileData(long userID, long fileID, Stream outStream)
        {
            return m_Client.ReceiveFileData(userID, fileID, outStream);
        }

        public ErrorCode CancelSendFile(long userID, long fileID)
        {
            return m_Client.CancelSendFile(userID, fileID);
        }

        public ErrorCode CancelReceiveFile(long userID, long fileID)
        {
            return m_Client.CancelReceiveFile(userID, fileID);
        }

        /// <summary>
        /// 添加朋友
        /// </summary>
        public ErrorCode AddFriend(long userID, long friendGroupID, byte encryptedRemarkLength, byte[] encryptedRemark, ushort encryptedVerDataLength, byte[] encryptedVerData)
        {
            return m_Client.AddFriend(userID, friendGroupID, encryptedRemarkLength, encryptedRemark, encryptedVerDataLength, encryptedVerData);
        }
        /// <summary>
        /// 删除朋友
        /// </summary>
        public ErrorCode DeleteFriend(long userID)
        {
            return m_Client.DeleteFriend(userID);
        }

        /// <summary>
        /// 创建朋友组
        /// </summary>
        public ErrorCode CreateFriendGroup(byte encryptedGroupNameLength, byte[] encryptedGroupName, out long friendGroupID)
        {
            return m_Client.CreateFriendGroup(encryptedGroupNameLength, encryptedGroupName, out friendGroupID);
        }
        /// <summary>
        /// 删除朋友组
        /// </summary>
        public ErrorCode DeleteFriendGroup(long friendGroupID)
        {
            return m_Client.DeleteFriendGroup(friendGroupID);
        }
        /// <summary>
        /// 移动朋友
        /// </summary>
        public ErrorCode MoveFriend(long userID, long friendGroupID)
        {
            return m_Client.MoveFriend(userID, friendGroupID);
        }
        /// <summary>
        /// 接受请求
        /// </summary>
        public ErrorCode AcceptFriendRequest(long userID, long friendGroupID, byte encryptedRemarkLength, byte[] encryptedRemark)
        {
            return m_Client.AcceptFriendRequest(userID, friendGroupID, encryptedRemarkLength, encryptedRemark);
        }
        /// <summary>
        /// 拒绝请求
        /// </summary>
        public ErrorCode RejectFriendRequest(long userID, ushort encryptedGroundsLength, byte[] encryptedGrounds)
        {
            return m_Client.RejectFriendRequest(userID, encryptedGroundsLength, encryptedGrounds);
        }
        /// <summary>
        /// 获取朋友列表
        /// </summary>
        public ErrorCode GetFriendList(out List<ClientFriendInfo> friendList)
        {
            // Copies the plain profile fields and decrypts each remark with the account AES key
            // using the stored remark length; friendList stays null on error.
            List<EncryptedFriendInfo> list;
            ErrorCode result = m_Client.GetFriendList(out list);
            friendList = null;
            if (result == ErrorCode.NoneError)
            {
                friendList = new List<ClientFriendInfo>(list.Count);
                foreach (EncryptedFriendInfo info in list)
                {
                    friendList.Add(new ClientFriendInfo()
                    {
                        UserID = info.UserID,
                        Nickname = info.Nickname,
                        Description = info.Description,
                        Gender = info.Gender,
                        Age = info.Age,
                        EMail = info.EMail,
                        Remark = Encoding.UTF8.GetString(DecryptAesData(info.EncryptedRemark, info.EncryptedRemarkLength)),
                        FriendGroupID = info.FriendGroupID
                    });
                }
            }
            return result;
        }
        /// <summary>
        /// 获取分组
        /// </summary>
        public ErrorCode GetFriendGroupList(out List<ClientFriendGroupInfo> friendGroupList)
        {
            return m_Client.GetFriendGroupList(out friendGroupList);
        }

        /// <summary>
        /// 发送回执
        /// </summary>
        public ErrorCode SendReceipts(long messageID)
        {
            return m_Client.SendReceipts(messageID);
        }

        /// <summary>
        /// 获取通知列表
        /// </summary>
        /// <param name="startTime">开始时间</param>
        /// <param name="stopTime">停止时间</param>
        /// <param name="startIndex">起始索引</param>
        /// <param name="maxCount">最大数量</param>
        /// <param name="type">排序规则</param>
        /// <param name="notificationInfoList">通知列表</param>
        public ErrorCode GetNotificationList(DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, out List<NotificationInfo> notificationInfoList)
        {
            return m_Client.GetNotificationList(startTime, stopTime, startIndex, maxCount, type, out notificationInfoList);
        }

        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="msg">通知内容</param>
        /// <param name="groupList">接收通知的组列表</param>
        public ErrorCode SendNotification(string msg, long[] groupList)
        {
            return m_Client.SendNotification(msg,groupList);
        }

        public ErrorCode GetServerPictureChangeTime(long serverTypeID, out DateTime changeTime)
        {
            return m_Client.GetServerPictureChangeTime(serverTypeID, out changeTime);
        }

        public ErrorCode GetServerPicture(long serverTypeID, out Image picture)
        {
            return m_Client.GetServerPicture(serverTypeID, out picture);
        }

        public ErrorCode GetPrivateServerTypeInfo(long serverTypeID, out DataServerTypeInfo typeInfo)
        {
            return m_Client.GetPrivateServerTypeInfo(serverTypeID, out typeInfo);
        }

        public ErrorCode GetRangeList(out List<Range> rangeList)
        {
            return m_Client.GetRangeList(out rangeList);
        }

        public ErrorCode CreateNotificationGroup(string groupName, List<Range> rangeList, out long groupID)
        {
            return m_Client.CreateNotificationGroup(groupName, rangeList, out groupID);
        }

        public ErrorCode DeleteNotificationGroup(long groupID)
        {
            return m_Client.DeleteNotificationGroup(groupID);
        }

        public ErrorCode ModifyNotificationGroup(long groupID, string newName, List<Range> newList)
        {
            return m_Client.ModifyNotificationGroup(groupID, newName, newList);
        }

        public ErrorCode GetNotificationGroupList(out List<NotificationGroup> groupList)
        {
            return m_Client.GetNotificationGroupList(out groupList);
        }

        public ErrorCode ClientStateNotification(ClientActiveState state)
        {
            return m_Client.ClientStateNotification(state);
        }

        /// <summary>
        /// Creates a group RSA key pair and a random AES key, wraps both with the user's RSA codec,
        /// encrypts each server's credentials with the group AES key, creates the group and stores
        /// the group public key, all in one transaction. Any non-NoneError result revokes the
        /// transaction in the finally.
        /// </summary>
        public ErrorCode CreateGroup(ClientGroupInfo groupInfo, List<ClientServerInfo> serverList, out long groupID)
        {
            groupID = 0;
            long transactionID;
            ErrorCode result = m_Client.CreateTransaction(1, out transactionID);
            if (result != ErrorCode.NoneError) return result;
            try
            {
                RsaCodec codec = new RsaCodec(DataCodecKeyLength.Length2048);
                byte[] privateKey = codec.ExportKey(true);
                byte[] publicKey = codec.ExportKey(false);

                // The random GUID hex text becomes the group AES key; DecryptGroupAesData and
                // EncryptGroupAesData recover it from EncryptedKey.
                byte[] key = System.Text.Encoding.UTF8.GetBytes(MD5Convert.ArrayToHexString(System.Guid.NewGuid().ToByteArray(), false));
                AesCodec aesCodec = new AesCodec(key);
                ushort keyLength = (ushort)key.Length;
                // Wrapped with the creator's RSA codec, so GetGroupKey's record can be unwrapped
                // through DecryptRsaData by a member holding the matching key.
                byte[] encryptedKey = EncryptRsaData(key);
                ushort privateKeyLength = (ushort)privateKey.Length;
                byte[] encryptedPrivateKey = EncryptRsaData(privateKey);

                ClientGroupKey groupKey = new ClientGroupKey();
                groupKey.EncryptedKey = encryptedKey;
                // The stored lengths are plaintext lengths, which DecryptRsaData needs to trim the
                // unwrapped keys.
                groupKey.EncryptedKeyLength = keyLength;
                groupKey.EncryptedPrivateKey = encryptedPrivateKey;
                groupKey.EncryptedPrivateKeyLength = privateKeyLength;

                List<EncryptedServerInfo> encryptedServerList = new List<EncryptedServerInfo>();
                foreach (var item in serverList)
                {
                    EncryptedServerInfo encryptedInfo = new EncryptedServerInfo();
                    encryptedInfo.ServerTypeID = item.ServerType.TypeID;

                    // Same [length][account][length][password] layout as personal servers, with a
                    // zero length byte for a null field: null account and password "pw" give 00 02
                    // p w, four bytes.
                    List<byte> buffer = new List<byte>();
                    if (item.Account != null)
                    {
                        byte[] buff = Encoding.UTF8.GetBytes(item.Account);
                        buffer.Add((byte)buff.Length);
                        buffer.AddRange(buff);
                    }
                    else
                    {
                        buffer.Add(0);
                    }
                    if (item.Password != null)
                    {
                        byte[] buff = Encoding.UTF8.GetBytes(item.Password);
                        buffer.Add((byte)buff.Length);
                        buffer.AddRange(buff);
                    }
                    else
                    {
                        buffer.Add(0);
                    }

                    // The plain length is taken from the list before encryption, as
                    // UpdateGroupDataServerList needs it to decrypt.
                    encryptedInfo.EncryptedDataLength = (ushort)buffer.Count;
                    encryptedInfo.EncryptedData = EncryptData(aesCodec, buffer.ToArray());

                    encryptedServerList.Add(encryptedInfo);
                }

                result = m_Client.CreateGroup(groupInfo, groupKey, encryptedServerList, transactionID, out groupID);
                if (result != ErrorCode.NoneError) return result;

                if (m_PublicKeyClient == null)
                {
                    result = UpdatePublicKeyClient();
                    if (result != ErrorCode.NoneError) return result;
                }

                // The group public key goes in under the same transaction, so a failure here also
                // revokes the group.
                result = m_PublicKeyClient.CreateGroupPublicKey(publicKey, transactionID);
                if (result != ErrorCode.NoneError) return result;

                long completed, unfinished;
                result = m_Client.SubmitTransaction(transactionID, out completed, out unfinished);
                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (result != ErrorCode.NoneError) m_Client.RevokeTransaction(transactionID);
            }
        }
        public ErrorCode GetGroupList(out List<ClientGroupInfo> groupList)
        {

            return m_Client.GetGroupList(out groupList);
        }

        /// <summary>
        /// Answers from the cache when possible and asks the server only on a miss; a failed fetch
        /// is not cached, so the next call asks again.
        /// </summary>
        internal ErrorCode GetGroupKey(long groupID, out ClientGroupKey groupKey)
        {
            if (!GroupKeyList.TryGetValue(groupID, out groupKey))
            {
                ErrorCode result = m_Client.GetGroupKey(groupID, out groupKey);
                if (result == ErrorCode.NoneError)
                {
                    GroupKeyList[groupID] = groupKey;
                }
                return result;
            }
            return ErrorCode.NoneError;
        }
        /// <summary>
        /// Encrypts the answer with the group's public key, fetched from the public-key server, and
        /// sends it with its plaintext length. The group's private key, recovered by
        /// DecryptGroupRsaData, can read it.
        /// </summary>
        public ErrorCode JoinGroup(long groupID, string answer)
        {
            ErrorCode result;
            if (m_PublicKeyClient == null)
            {
                result = UpdatePublicKeyClient();
                if (result != ErrorCode.NoneError) return result;
            }
            byte[] groupPublicKey;
            byte[] encryptedAnsData = System.Text.Encoding.UTF8.GetBytes(answer);
            result = m_PublicKeyClient.GetGroupPublicKey(groupID, out groupPublicKey);
            if (result != ErrorCode.NoneError) return result;
            RsaCodec codec = new RsaCodec(DataCodecKeyLength.Length2048, groupPublicKey);
            // Plaintext length is taken before the answer bytes are replaced by their ciphertext.
            ushort encryptedAnsDataLength = (ushort)encryptedAnsData.Length;
            encryptedAnsData = EncryptData(codec, encryptedAnsData);
            return m_Client.JoinGroup(groupID, encryptedAnsDataLength, encryptedAnsData);
        }

        public ErrorCode DisbandGroup(long groupID)
        {
            return m_Client.DisbandGroup(groupID);
        }

        public ErrorCode TransferGroup(long groupID, long userID)
        {
            return m_Client.TransferGroup(groupID, userID);
        }

        public ErrorCode ExitGroup(long groupID)
        {
            return m_Client.ExitGroup(groupID);
        }

        public ErrorCode SetGroupInfo(ClientGroupInfo groupInfo)
        {
            return m_Client.SetGroupInfo(groupInfo);
        }

        public ErrorCode GetGroupInfo(long groupID, out ClientGroupInfo groupInfo)
        {
            return m_Client.GetGroupInfo(groupID,out groupInfo);
        }

        /// <summary>
        /// Gets the group's key record, unwraps the group AES key with the user's RSA codec on
        /// every call, and decrypts with it. data is null when the key record could not be
        /// obtained.
        /// </summary>
        public ErrorCode DecryptGroupAesData(long groupID, byte[] encryptedData, int len, out byte[] data)
        {
            ClientGroupKey key;
            ErrorCode result = GetGroupKey(groupID,out key);
            if(result == ErrorCode.NoneError)
            {
                byte[] aesKey = DecryptRsaData(key.EncryptedKey, key.EncryptedKeyLength);
               data = DecryptData(new AesCodec(aesKey), encryptedData, len);
            }
            else
            {
                data = null;
            }
            return result;
        }
        /// <summary>
        /// Same as the AES variant, but unwraps the group's private key and decrypts with a
        /// 2048-bit RSA codec built from it.
        /// </summary>
        public ErrorCode DecryptGroupRsaData(long groupID, byte[] encryptedData, int len, out byte[] data)
        {
            ClientGroupKey key;
            ErrorCode result = GetGroupKey(groupID, out key);
            if (result == ErrorCode.NoneError)
            {
                byte[] rsaKey = DecryptRsaData(key.EncryptedPrivateKey, key.EncryptedPrivateKeyLength);
                data = DecryptData(new RsaCodec(DataCodecKeyLength.Length2048, rsaKey), encryptedData, len);
            }
            else
            {
                data = null;
            }
            return result;
        }
        /// <summary>
        /// encryptedData is the plaintext input here; the result is that input encrypted with the
        /// group AES key, unwrapped on every call.
        /// </summary>
        public ErrorCode EncryptGroupAesData(long groupID, byte[] encryptedData, out byte[] data)
        {
            ClientGroupKey key;
            ErrorCode result = GetGroupKey(groupID, out key);
            if (result == ErrorCode.NoneError)
            {
                byte[] aesKey = DecryptRsaData(key.EncryptedKey, key.EncryptedKeyLength);
                data = EncryptData(new AesCodec(aesKey), encryptedData);
            }
            else
            {
                data = null;
            }
            return result;
        }
        /// <summary>
        /// Encrypts with an RSA codec built from the group's unwrapped private key.
        /// </summary>
        public ErrorCode EncryptGroupRsaData(long groupID, byte[] encryptedData, out byte[] data)
        {
            ClientGroupKey key;
            ErrorCode result = GetGroupKey(groupID, out key);
            if (result == ErrorCode.NoneError)
            {
                byte[] rsaKey = DecryptRsaData(key.EncryptedPrivateKey, key.EncryptedPrivateKeyLength);
                data = EncryptData(new RsaCodec(DataCodecKeyLength.Length2048, rsaKey), encryptedData);
            }
            else
            {
                data = null;
            }
            return result;
        }
        /// <summary>
        /// Decrypts the bulletin with the group AES key; on a key failure that error is returned
        /// and the string stays null.
        /// </summary>
        public ErrorCode GetGroupBulletin(long groupID, out string groupBulletin)
        {
            ushort encryptedGroupBulletinLength;
            byte[] encryptedGroupBulletin;
            string str = null;
            ErrorCode result = m_Client.GetGroupBulletin(groupID,out encryptedGroupBulletinLength, out encryptedGroupBulletin);
            if (result == ErrorCode.NoneError)
            {
                // The same variable receives the plaintext, which is null when the group key could
                // not be obtained.
                result = DecryptGroupAesData(groupID, encryptedGroupBulletin, encryptedGroupBulletinLength, out encryptedGroupBulletin);
                if (encryptedGroupBulletin != null) str = System.Text.Encoding.UTF8.GetString(encryptedGroupBulletin);
            }
            groupBulletin = str;
            return result;
        }
        /// <summary>
        /// Records the plaintext length, encrypts with the group AES key, and sends both; a key
        /// failure returns before any request.
        /// </summary>
        public ErrorCode ModifyGroupBulletin(long groupID, string groupBulletin)
        {
            byte[] encryptedGroupBulletin = System.Text.Encoding.UTF8.GetBytes(groupBulletin);
            ushort encryptedGroupBulletinLength = (ushort)encryptedGroupBulletin.Length;
            ErrorCode result = EncryptGroupAesData(groupID, encryptedGroupBulletin, out encryptedGroupBulletin);
            if (result != ErrorCode.NoneError) return result;
            return m_Client.ModifyGroupBulletin(groupID,encryptedGroupBulletinLength, encryptedGroupBulletin);
        }

        public ErrorCode ModifyGroupDescription(long groupID, string groupDescription)
        {
            return m_Client.ModifyGroupDescription(groupID, groupDescription);
        }

        public ErrorCode ModifyGroupVerType(long groupID, GroupVerType verType, string question)
        {
           return m_Client.ModifyGroupVerType(groupID,verType,question);
        }

        public ErrorCode ModifyGroupName(long groupID, string name)
        {
            return m_Client.ModifyGroupName(groupID, name);
        }

        public ErrorCode ModifyGroupType(long groupID, GroupType type)
        {
            return m_Client.ModifyGroupType(groupID,type);
        }

        public ErrorCode SetGroupPicture(long groupID, byte[] image)
        {
            return m_Client.SetGroupPicture(groupID,image);
        }

        public ErrorCode GetGroupPicture(long groupID, PreviewType type, out byte[] image)
        {
            return m_Client.GetGroupPicture(groupID, type, out image);
        }

        public ErrorCode GetGroupPictureChangeTime(long groupID, out DateTime changeTime)
        {
            return m_Client.GetGroupPictureChangeTime(groupID, out changeTime);
        }
        public ErrorCode GetGroupMemberList(long groupID, out List<ClientGroupMemberInfo> groupMemberInfoList)
        {
            return m_Client.GetGroupMemberList(groupID,out groupMemberInfoList);
        }
        public ErrorCode DeleteGroupMember(long groupID, long userID)
        {
            return m_Client.DeleteGroupMember(groupID, userID);
        }
        public ErrorCode SetGroupMemberNikeName(long groupID, string nikeName)
        {
            return m_Client.SetGroupMemberNikeName(groupID, nikeName);
        }

        /// <summary>
        /// Fetches the applicant's public key, unwraps the group AES key and private key with the
        /// user's RSA codec, re-encrypts each for the applicant, and sends them. The lengths sent
        /// are the plaintext lengths from the key record, which CreateGroup set to the unwrapped
        /// key sizes.
        /// </summary>
        public ErrorCode AllowJoinGroup(long groupID, long userID)
        {
            ErrorCode result;
            if (m_PublicKeyClient == null)
            {
                result = UpdatePublicKeyClient();
                if (result != ErrorCode.NoneError) return result;
            }
            byte[] userPublicKey;
            result = m_PublicKeyClient.GetUserPublicKey(userID,out userPublicKey);
            if (result != ErrorCode.NoneError) return result;
            RsaCodec codec=new RsaCodec(DataCodecKeyLength.Length2048,userPublicKey);
            ClientGroupKey key;
            result = GetGroupKey(groupID, out key);
            if (result != ErrorCode.NoneError) return result;
            byte[] encryptedKey = DecryptRsaData(key.EncryptedKey, key.EncryptedKeyLength);
            encryptedKey = EncryptData(codec, encryptedKey);
            byte[] encryptedPrivateKey = DecryptRsaData(key.EncryptedPrivateKey, key.EncryptedPrivateKeyLength);
            encryptedPrivateKey = EncryptData(codec, encryptedPrivateKey);
            return m_Client.AllowJoinGroup(groupID, userID, key.EncryptedPrivateKeyLength ,encryptedPrivateKey,key.EncryptedKeyLength,encryptedKey);
        }

        /// <summary>
        /// The reason text is encrypted with the applicant's public key and sent with its plaintext
        /// length.
        /// </summary>
        public ErrorCode RefusedJoinGroup(long groupID, long userID, string grounds,bool reject)
        {
            ErrorCode result;
            if (m_PublicKeyClient == null)
            {
                result = UpdatePublicKeyClient();
                if (result != ErrorCode.NoneError) return result;
            }
            byte[] userPublicKey;
            result = m_PublicKeyClient.GetUserPublicKey(userID, out userPublicKey);
            if (result != ErrorCode.NoneError) return result;
            RsaCodec codec = new RsaCodec(DataCodecKeyLength.Length2048, userPublicKey);
            byte[] buff=System.Text.Encoding.UTF8.GetBytes(grounds);
            ushort groundsLength = (ushort)buff.Length;
            buff = EncryptData(codec, buff);
            return m_Client.RefusedJoinGroup(groupID,userID,groundsLength,buff,reject);
        }

        public ErrorCode SetGroupMemberType(long groupID, long userID, GroupMemberType type)
        {
            return m_Client.SetGroupMemberType(groupID, userID, type);
        }

        /// <summary>
        /// Needs the group key first, fetches the group's encrypted server list, unwraps the group
        /// AES key once for the whole list, decrypts each entry's credentials in the CreateGroup
        /// layout, stores the list, then builds and logs in the matching DataClients.
        /// </summary>
        public ErrorCode UpdateGroupDataServerList(long groupID)
        {
            ClientGroupKey key;
            ErrorCode result = GetGroupKey(groupID, out key);
            if (result != ErrorCode.NoneError) return result;

            EncryptedServerInfo[] encryptedList;
            result = m_Client.GetGroupDataServerList(groupID,out encryptedList);
            if (result != ErrorCode.NoneError) return result;

            ClientServerInfo[] decryptedList = new ClientServerInfo[encryptedList.Length];
            AesCodec codec = new AesCodec(DecryptRsaData(key.EncryptedKey, key.EncryptedKeyLength));
            for (int i = 0; i < decryptedList.Length; i++)
            {
                EncryptedServerInfo encryptedInfo = encryptedList[i];
                ClientServerInfo decryptedInfo = new ClientServerInfo();
                decryptedInfo.ServerID = encryptedInfo.ServerID;
                decryptedInfo.NewServerID = encryptedInfo.NewServerID;
                decryptedInfo.ServerType = GetDataServerTypeInfoByTypeID(encryptedInfo.ServerTypeID);
                Debug.Assert(decryptedInfo.ServerType != null, "GetDataServerTypeInfoByTypeID(" + encryptedInfo.ServerTypeID + ")=" + decryptedInfo.ServerType);
                decryptedInfo.CreationTime = encryptedInfo.CreationTime;
                // Entries without a credential blob keep Account and Password null.
                if (encryptedInfo.EncryptedDataLength != 0)
                {
                    byte[] decryptedData = DecryptData(codec, encryptedInfo.EncryptedData, encryptedInfo.EncryptedDataLength);
                    int index = 0;
                    int len = decryptedData[index];
                    index++;
                    decryptedInfo.Account = Encoding.UTF8.GetString(decryptedData, index, len);
                    index += len;
                    len = decryptedData[index];
                    index++;
                    decryptedInfo.Password = Encoding.UTF8.GetString(decryptedData, index, len);
                }
                decryptedList[i] = decryptedInfo;
            }
            // The whole decrypted array replaces the group's previous list in one assignment.
            lock (GroupDataServerList)
            {
                GroupDataServerList[groupID] = decryptedList;
            }
            return UpdateGroupDataClientList(groupID);
        }

        /// <summary>
        /// Returns null when the group's servers were never loaded.
        /// </summary>
        public ClientServerInfo[] GetGroupDataServerList(long groupID)
        {
            ClientServerInfo[] list;
            lock (GroupDataServerList)
            {
                GroupDataServerList.TryGetValue(groupID, out list);
            }
            return list;
        }

        /// <summary>
        /// Searches only the cached list of that group; null when the group or server is not
        /// cached.
        /// </summary>
        public ClientServerInfo GetGroupDataServerInfo(long groupID, long serverID)
        {
            lock (GroupDataServerList)
            {
                ClientServerInfo[] serverList;
                if (GroupDataServerList.TryGetValue(groupID, out serverList))
                {
                    foreach (var item in serverList)
                    {
                        if (item.ServerID == serverID) return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the group's DataClient array in the same order as its server list, reusing the
        /// per-type client or creating one, and calls VerLogin for every entry whether or not the
        /// client is already logged in. It stops at the first failed login without storing a new
        /// array, and throws when the group's server list is not loaded.
        /// </summary>
        internal ErrorCode UpdateGroupDataClientList(long groupID)
        {
            lock (AllDataClient)
            {
                ClientServerInfo[] serverList = GetGroupDataServerList(groupID);
                if (serverList == null) throw new Exception("serverList is null");
                // Upload and download address the RandomSplit part i and handle i through this
                // same index, so the order must follow the server list.
                DataClient[] clientList = new DataClient[serverList.Length];//这个列表顺序对应serverList，不可以随便改变
                for (int i = 0; i < clientList.Length; i++)
                {
                    ClientServerInfo serverInfo = serverList[i];
                    DataClient dataClient = GetDataClientByServerTypeID(serverInfo.ServerType.TypeID);
                    if (dataClient == null)
                    {
                        // Debug-only check that the type has at least one address before a client
                        // is built for it.
                        Debug.Assert(serverInfo.ServerType.AddressList.Length != 0, "服务器类型地址数量=" + serverInfo.ServerType.AddressList.Length);
                        dataClient = new DataClient(m_Client, serverInfo.ServerType);
                        AllDataClient[serverInfo.ServerType.TypeID] = dataClient;
                    }
                    ErrorCode result = dataClient.VerLogin(serverInfo.Account, serverInfo.Password, "");
                    if (result != ErrorCode.NoneError)
                    {
                        return result;
                    }
                    clientList[i] = dataClient;
                }
                lock (GroupDataClientList)
                {
                    GroupDataClientList[groupID] = clientList;
                }
                return ErrorCode.NoneError;
            }
        }
        internal DataClient[] GetGroupDataClientList(long groupID) 
        {
            DataClient[] list;
            lock (GroupDataClientList)
            {
                GroupDataClientList.TryGetValue(groupID, out list);
            }
            return list;
        }
  
        public ErrorCode GetGroupFileCount(long groupID, DateTime startTime, DateTime stopTime, out long fileCount)
        {
            return m_Client.GetGroupFileCount(groupID,startTime,stopTime,out fileCount);
        }

        /// <summary>
        /// Fetches the encrypted file list, unwraps the group AES key once, and decrypts each
        /// file's name and metadata blob. The blob is: int64 file length, int32 seed, [length
        /// byte][key text], int64 server count, then per server an int64 server ID and an int64
        /// handle.
        /// </summary>
        public ErrorCode GetGroupFileList(long groupID, DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, bool desc, out ClientGroupFileInfo[] groupFileList)
        {
            EncryptedGroupFileInfo[] list;
            ErrorCode result = m_Client.GetGroupFileList(groupID, startTime, stopTime, startIndex, maxCount, type, desc, out list);
            if (result != ErrorCode.NoneError)
            {
                groupFileList = null;
                return result;
            }
            ClientGroupKey key;
            result = GetGroupKey(groupID, out key);
            if (result != ErrorCode.NoneError)
            {
                groupFileList = null;
                return result;
            }
            // Unwrapped once and reused for every file in the list.
            AesCodec aesCodec = new AesCodec(DecryptRsaData(key.EncryptedKey, key.EncryptedKeyLength));
            groupFileList = new ClientGroupFileInfo[list.Length];
            try
            {
                for (int i = 0; i < groupFileList.Length; i++)
                {
                    EncryptedGroupFileInfo encryptedFile = list[i];
                    byte[] buffer = DecryptData(aesCodec, encryptedFile.EncryptedFileName, encryptedFile.EncryptedFileNameLength);
                    string fileName = Encoding.UTF8.GetString(buffer);
                    buffer = DecryptData(aesCodec, encryptedFile.EncryptedData, encryptedFile.EncryptedDataLength);
                    int index = 0;
                    // Example: a file on one server with an empty key text gives a 37-byte blob, 8
                    // + 4 + 1 + 8 + 16.
                    long fileLength = BitConverter.ToInt64(buffer, index);
                    index += sizeof(long);
                    int seed = BitConverter.ToInt32(buffer, index);
                    index += sizeof(int);
                    int encryptionKeyLength = buffer[index];
                    index++;
                    string encryptionKey = Encoding.UTF8.GetString(buffer, index, encryptionKeyLength);
                    index += encryptionKeyLength;
                    long serverCount = BitConverter.ToInt64(buffer, index);
                    index += sizeof(long);
                    ClientFileServerInfo[] serverInfoList = new ClientFileServerInfo[serverCount];
                    ClientGroupFileInfo serverFile = new ClientGroupFileInfo()
                    {
                        CreationTime = encryptedFile.CreationTime,
                        GroupID = groupID,
                        UserID = encryptedFile.UserID,
                        FileID = encryptedFile.FileID,
                        FileName = fileName,
                        Length = fileLength,
                        Seed = seed,
                        EncryptionKey = encryptionKey,
                        ServerInfoList = serverInfoList
                    };
                    for (int n = 0; n < serverCount; n++)
                    {
                        long id = BitConverter.ToInt64(buffer, index);
                        index += sizeof(long);
                        long handle = BitConverter.ToInt64(buffer, index);
                        index += sizeof(long);
                        // Server IDs are resolved through the group's cached server list, so
                        // UpdateGroupDataServerList should have run; an unknown ID gives a null
                        // lookup result.
                        serverInfoList[n] = new ClientFileServerInfo(GetGroupDataServerInfo(groupID,id),handle);
                    }
                    
                    groupFileList[i] = serverFile;
                }
            }
            catch
            {
                throw;
            }
            return result;
        }

        public GPProtocol.ErrorCode GetGroupUsedSpace(long groupID, out long sum, out long used)
        {
            return m_Client.GetGroupUsedSpace(groupID, out sum, out used);
        }

        /// <summary>
        /// Opens a transaction, asks each part's data server to delete its piece by handle, then
        /// deletes the file record and submits only when that deletion succeeded. Any exception,
        /// including a missing DataClient, revokes the transaction and returns Unknown.
        /// </summary>
        public GPProtocol.ErrorCode DeleteGroupFile(ClientGroupFileInfo file)
        {
            long transactionID;
            ErrorCode result = m_Client.CreateTransaction(1, out transactionID);
            if (result != ErrorCode.NoneError) return result;
            try
            {
                ClientFileServerInfo[] serverList = file.ServerInfoList;
                foreach (ClientFileServerInfo item in serverList)
                {
                    DataClient client = GetDataClientByServerTypeID(item.ServerType.TypeID);
                    // A part whose server type has no DataClient yet throws here and ends in the
                    // revoke branch.
                    if (client == null) throw new Exception("client not exist");
                    client.DeleteGroupFile(file.GroupID, item.ServerID, file.UserID, item.Handle,transactionID);
                }
                result = m_Client.DeleteGroupFileInfo(file.GroupID, file.FileID, transactionID);
                if (result == ErrorCode.NoneError)
                {
                    long completed, unfinished;
                    m_Client.SubmitTransaction(transactionID, out completed, out unfinished);
                }
            }
            catch
            {
                m_Client.RevokeTransaction(transactionID);
                result = ErrorCode.Unknown;
            }
            return result;
        }

        /// <summary>
        /// 创建长传任务
        /// </summary>
        /// <param name="file"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public GroupUploadTask CreateGroupUploadFileTask(string file, long groupID, object state)
        {
            if (GroupDataClientList == null) throw new Exception("GroupDataClientList is null");
            GroupUploadTask task = new GroupUploadTask(file, groupID, state);
            task.TaskState = TaskState.Running;
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                delegate(object args)
                {
                    long transactionID = 0;
                    try
                    {
                        
                        // Reads the group's cached server list; a null list makes the first use
                        // below throw, and the task ends as Failed.
                        ClientServerInfo[] serverList = GetGroupDataServerList(groupID);
                        using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            task.FileLength = stream.Length;
                            // The seed is stored in the file metadata so a download can rebuild
                            // exactly the same split.
                            int seed = new Random().Next();
                            // GetPartSize(i) is the byte count for server i, Next(i) the next
                            // chunk length for it, and IsRandomOver(i) tells when its share is
                            // exhausted; the download replays the same calls.
                            RandomSplit rand = new RandomSplit(seed, 1, 4, serverList.Length, stream.Length);
                            task.ErrorCode = m_Client.CreateTransaction(1, out transactionID);
                            if (task.ErrorCode != ErrorCode.NoneError)
                            {
                                task.Exception = new Exception("CreateTransaction Error");
                                task.TaskState = TaskState.Failed;
                                return;
                            }
                            try
                            {
                                byte[] fileNameBytes = Encoding.UTF8.GetBytes(Path.GetFileName(file));
                                // Plaintext length of the file name, taken before the bytes are
                                // replaced by their ciphertext.
                                byte fileNameLength = (byte)fileNameBytes.Length;

                                task.ErrorCode = EncryptGroupAesData(groupID, fileNameBytes, out fileNameBytes);
                                if (task.ErrorCode != ErrorCode.NoneError)
                                {
                                    task.Exception = new Exception("EncryptGroupAesData FileName Error");
                                    task.TaskState = TaskState.Failed;
                                    return;
                                }
                                // Builds the metadata blob in the layout GetGroupFileList parses,
                                // with a zero-length key text.
                                List<byte> buffer = new List<byte>();
                                buffer.AddRange(BitConverter.GetBytes(stream.Length));
                                buffer.AddRange(BitConverter.GetBytes(seed));
                                //解密密钥
                                buffer.Add(0);
                                buffer.AddRange(BitConverter.GetBytes((long)serverList.Length));
                                long[] handleList = new long[serverList.Length];
                                DataClient[] clientList = new DataClient[serverList.Length];//和服务器列表进行绑定
                                ClientFileServerInfo[] serverInfoList = new ClientFileServerInfo[serverList.Length];
                                for (int i = 0; i < serverList.Length; i++)
                                {
                                    ClientServerInfo info = serverList[i];
                                    DataClient dataClient = GetDataClientByServerTypeID(info.ServerType.TypeID);
                                    clientList[i] = dataClient;
                                    // Each server gets a remote file of its part size in the same
                                    // transaction; the handle is written into the metadata blob
                                    // and into the task's FileInfo.
                                    task.ErrorCode = dataClient.CreateGroupFile(groupID, info.ServerID, rand.GetPartSize(i), transactionID, out handleList[i]);
                                    serverInfoList[i] = new ClientFileServerInfo(info, handleList[i]);
                                    if (task.ErrorCode != ErrorCode.NoneError)
                                    {
                                        task.Exception = new Exception("CreateGroupFile Error");
                                        task.TaskState = TaskState.Failed;
                                        return;
                                    }
                                    buffer.AddRange(BitConverter.GetBytes(info.ServerID));
                                    buffer.AddRange(BitConverter.GetBytes(handleList[i]));
                                }
                                // The blob's plaintext length is taken before encryption and sent
                                // as a ushort.
                                ushort fileDataLength = (ushort)buffer.Count;
                                task.ErrorCode = EncryptGroupAesData(groupID, buffer.ToArray(), out byte[] fileData);
                                if (task.ErrorCode != ErrorCode.NoneError)
                                {
                                    task.Exception = new Exception("EncryptGroupAesData FileData Error");
                                    task.TaskState = TaskState.Failed;
                                    return;
                                }
                                task.ErrorCode = m_Client.CreateGroupFileInfo(groupID, fileNameLength, fileNameBytes, fileDataLength, fileData, transactionID, out long fileID);
                                if (task.ErrorCode != ErrorCode.NoneError)
                                {
                                    task.Exception = new Exception("CreateGroupFileInfo Error");
                                    task.TaskState = TaskState.Failed;
                                    return;
                                }
                                // FileInfo is set before the data transfer starts; only TaskState
                                // Completed means the upload finished.
                                task.FileInfo = new ClientGroupFileInfo()
                                {
                                    CreationTime = DateTime.Now,
                                    EncryptionKey = "",
                                    GroupID = groupID,
                                    UserID = UserID,
                                    FileID = fileID,
                                    Length = stream.Length,
                                    FileName = Path.GetFileName(file),
                                    Seed = seed,
                                    ServerInfoList = serverInfoList
                                };
                                BufferedStream bufferStream = new BufferedStream(stream, 8388608);//8 * 1024 * 1024
                                // Each server's buffer holds 2 MiB plus rand.Max, so one more
                                // chunk still fits when a buffer is just below the 2 MiB flush
                                // threshold.
                                Buffer[] bufferList = new Buffer[clientList.Length];//每个服务器一个缓冲
                                long[] writePositionList = new long[clientList.Length];//每个服务长度
                                AutoResetEvent reset = new AutoResetEvent(false);
                                long SendCount = 0;
                                long SendCompletedCount = 0;
                                object Lock = new object();
                                // One lock per server: only one write per server handle runs at a
                                // time, and the offset update below waits for it.
                                object[] LockList = new object[clientList.Length];
                                for (int i = 0; i < bufferList.Length; i++)
                                {
                                    bufferList[i] = new Buffer(i, 2097152 + rand.Max);//最大可能2M+一个最大的随机数，防止读取了无法存储
                                    LockList[i] = new object();
                                }
                                int writeIndex = 0;

                                int writeLength = 0;
                                int count = clientList.Length;
                                long totalLength = 0;
                                long fileLength = stream.Length;
                                Debugger.Log(1, "", DateTime.Now + "->开始上传文件\r\n");
                                // Round-robin over the servers: each turn asks RandomSplit for
                                // that server's next chunk length and reads that many bytes from
                                // the file into its buffer. If Next returns 3 for server 0 and 5
                                // for server 1, file bytes 0 to 2 go to server 0 and bytes 3 to 7
                                // to server 1, and so on; the download loop walks the same
                                // sequence back.
                                while (totalLength != fileLength && task.TaskState == TaskState.Running)
                                {
                                    writeLength = rand.Next(writeIndex);
                                   
                                    Buffer wbuffer = bufferList[writeIndex];
                                    if (writeLength != 0)
                                    {
                                        // Counters move only when the full requested length was
                                        // read.
                                        int len = bufferStream.Read(wbuffer.Data, wbuffer.Count, writeLength);
                                        if (writeLength == len)
                                        {
                                            totalLength += writeLength;
                                            wbuffer.Count += writeLength;
                                        }
                                    }
                                    // Sends a buffer once it reaches 2 MiB, or when that server's
                                    // share is finished and the buffer still holds data.
                                    if (wbuffer.Count >= 2097152 || (rand.IsRandomOver(writeIndex) && wbuffer.Count > 0))
                                    {
                                        lock (LockList[writeIndex])
                                        {
                                            // The offset inside the server's part is assigned
                                            // under the server lock and the running offset
                                            // advanced: a first buffer of 2,097,200 bytes goes to
                                            // position 0 and the next one to 2,097,200.
                                            wbuffer.Position = writePositionList[writeIndex];
                                            
                                            writePositionList[writeIndex] += wbuffer.Count;
                                            // The buffer is handed to a pool thread, which writes
                                            // it in 1 KiB slices, checks for cancellation before
                                            // each slice and updates progress.
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(
                                                delegate(object obj)
                                                {
                                                    Buffer queuedBuffer = obj as Buffer;
                                                    lock (LockList[queuedBuffer.Index])
                                                    {
                                                        try
                                                        {
                                                            DataClient client = clientList[queuedBuffer.Index];
                                                            ClientServerInfo info = serverList[queuedBuffer.Index];
                                                            Debugger.Log(1, "", "开始写入文件数据,服务器ID:" + info.ServerID + " 句柄:" + handleList[queuedBuffer.Index] + " 位置:" + queuedBuffer.Position + " 长度:" + queuedBuffer.Count + "\r\n");
                                                            task.ErrorCode = client.WriteGroupFile(groupID, info.ServerID, handleList[queuedBuffer.Index], queuedBuffer.Position,queuedBuffer.Count,
                                                                delegate(GPCommon.EncryptionStream writeStream)
                                                                {
                                                                    // i << 10 is i * 1024; a 2500-byte buffer is sent as
                                                                    // slices of 1024, 1024 and 452 bytes.
                                                                    for (int i = 0; ((i << 10) < queuedBuffer.Count); i++)
                                                                    {
                                                                        if (task.TaskState == TaskState.Canceled)
                                                                        {
                                                                            throw new OperationCanceledException();
                                                                        }
                                                                        int sendLen = Math.Min(1024, queuedBuffer.Count - (i << 10));

                                                                        writeStream.Write(queuedBuffer.Data, i << 10, sendLen);
                                                                        long progress = 0;
                                                                        lock (Lock)
                                                                        {
                                                                            SendCount += sendLen;
                                                                            // Integer percentage of all bytes sent, raised only
                                                                            // when it grows: 524,288 of 1,048,576 bytes gives
                                                                            // 50.
                                                                            progress = SendCount * 100 / fileLength;
                                                                            if (progress > task.Progress)
                                                                            {
                                                                                task.Progress = (int)progress;
                                                                            }
                                                                        }
                                                                        task.TransferLength = SendCount;
                                                                    }
                                                                }
                                                                );
                                                            if (task.ErrorCode != ErrorCode.NoneError)
                                                            {
                                                                throw new Exception("WriteGroupFile Error");
                                                            }
                                                            lock (Lock)
                                                            {
                                                                SendCompletedCount += queuedBuffer.Count;
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            task.Exception = ex;
                                                            task.TaskState = TaskState.Failed;
                                                            reset.Set();
                                                        }
                                                        finally{
                                                            // When the bytes confirmed by every write equal the
                                                            // file length, the waiting worker is released.
                                                            if (SendCompletedCount == fileLength)
                                                            {
                                                                reset.Set();

                                                                Debugger.Log(1, "", "写入完成通知.\r\n");
                                                            }
                                                        }
                                                    }

                                                }
                                                ), wbuffer);
                                            // A fresh buffer replaces the queued one, so the pool
                                            // thread owns the old buffer exclusively.
                                            bufferList[writeIndex] = new Buffer(writeIndex, 2097152 + rand.Max);
                                        }
                                    }
                                    if (++writeIndex == count) writeIndex = 0;
                                }
                                // An empty file has nothing to write, so progress jumps to 100
                                // without waiting; otherwise the worker waits only while still
                                // Running.
                                if (fileLength == 0) task.Progress = 100;//空文件没有要写的数据
                                else if(task.TaskState==TaskState.Running)reset.WaitOne();//如果出现错误，或取消，那么不等待
                                Debugger.Log(1, "", "所有写入均完成\r\n");
                                // The transaction is submitted only with no exception, 100 percent
                                // progress and the task still Running.
                                if (task.Exception == null && task.Progress == 100 && task.TaskState == TaskState.Running)
                                {
                                    long ignore1, ignore2;
                                    task.ErrorCode = m_Client.SubmitTransaction(transactionID, out ignore1, out ignore2);
                                    if (task.ErrorCode != ErrorCode.NoneError)
                                    {
                                        throw new Exception("SubmitTransaction Error");
                                    }
                                    task.TaskState = TaskState.Completed;
                                }
                            }
                            catch
                            {
                                throw;
                            }

                        }
                    }
                    catch(Exception ex)
                    {
                        task.Exception = ex;
                        task.TaskState = TaskState.Failed;
                    }
                    finally
                    {
                        // Any ending other than Completed revokes the transaction when one was
                        // opened; task.Set signals waiters in every case.
                        if (task.TaskState!=TaskState.Completed)
                        {
                            if (transactionID != 0)
                            {
                                m_Client.RevokeTransaction(transactionID);
                            }
                        }
                        task.Set();
                    }
                }
            ));
            return task;
        }

        /// <summary>
        /// 创建群组文件下载任务
        /// </summary>
        public GroupDownloadTask CreateGroupDownloadFileTask(ClientGroupFileInfo file, string path, object state)
        {
            if (GroupDataClientList == null) throw new Exception("GroupDataClientList is null");
            GroupDownloadTask task = new GroupDownloadTask(file, path, state);
            task.TaskState = TaskState.Running;
            task.FileLength = file.Length;

            ThreadPool.QueueUserWorkItem(new WaitCallback(
                delegate(object args)
                {
                    try
                    {
                        // The same seed and arguments as the upload give the same part sizes and
                        // chunk lengths.
                        RandomSplit rand = new RandomSplit(file.Seed, 1, 4, file.ServerInfoList.Length, file.Length);
                        long totalLength = 0;
                        // FileMode.Create overwrites an existing file at path.
                        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            BufferedStream bufferStream = new BufferedStream(stream, 8388608);//8 * 1024 * 1024

                            DataClient[] clientList = new DataClient[file.ServerInfoList.Length];
                            for (int i = 0; i < file.ServerInfoList.Length; i++)
                            {
                                ClientFileServerInfo info = file.ServerInfoList[i];
                                DataClient dataClient = GetDataClientByServerTypeID(info.ServerType.TypeID);

                                Debug.Assert(dataClient != null);
                                if (dataClient == null)
                                {
                                    throw new Exception("GetDataClientByServerTypeID Error");
                                }
                                long partLength;
                                // Every part must open before any data is fetched; the first
                                // failure marks the task Failed and returns.
                                task.ErrorCode = dataClient.OpenGroupFile(file.GroupID, info.ServerID, file.UserID, info.Handle, out partLength);
                                if (task.ErrorCode != ErrorCode.NoneError)
                                {
                                    task.Exception = new Exception("OpenGroupFile Error");
                                    task.TaskState = TaskState.Failed;
                                    return;
                                }
                                clientList[i] = dataClient;
                            }

                            List<byte>[] bufferList = new List<byte>[file.ServerInfoList.Length];//每个服务器一个下载缓存
                            Buffer[] readBufferList = new Buffer[file.ServerInfoList.Length];
                            long ReadCount = 0;
                            object Lock = new object();
                            AutoResetEvent reset = new AutoResetEvent(false);
                            for (int i = 0; i < file.ServerInfoList.Length; i++)
                            {
                                bufferList[i] = new List<byte>(8388608);
                                // Count starts at the buffer's capacity, which the main loop reads
                                // as fully consumed, so its first request for this server triggers
                                // a refill from the cache.
                                readBufferList[i] = new Buffer(i, 2097152);
                                readBufferList[i].Count = 2097152;
                                ThreadPool.QueueUserWorkItem(new WaitCallback(
                                    delegate(object obj)
                                    {
                                        int index = (int)obj;
                                        ClientFileServerInfo serverInfo = file.ServerInfoList[index];
                                        DataClient client = clientList[index];
                                        List<byte> cache = bufferList[index];
                                        long position = 0;
                                        long length = 0;
                                        // The fetch thread reads exactly this server's part size
                                        // as computed from the seed.
                                        long partSize = rand.GetPartSize(index);
                                        while (task.TaskState == TaskState.Running)
                                        {
                                            // Fetching pauses, polling every millisecond, while
                                            // the cache holds 6291456 bytes or more, which caps
                                            // memory when the writer falls behind.
                                            if (cache.Count < 6291456)
                                            {
                                                Debugger.Log(1, "", DateTime.Now + "->开始下载数据,索引:" + index + " 当前数据量:" + cache.Count + "\r\n");
                                                try
                                                {
                                                    // The last piece is shorter: a 5,000,000-byte part
                                                    // is read as 2,097,152, 2,097,152 and 805,696 bytes.
                                                    length = Math.Min(2097152L, partSize - position);
                                                    byte[] data = new byte[length];
                                                    task.ErrorCode = client.ReadGroupFile(file.GroupID, serverInfo.ServerID, file.UserID, serverInfo.Handle, position, length,
                                                        delegate(GPCommon.EncryptionStream readStream, ErrorCode code)
                                                        {
                                                            // Reads in 1 KiB slices, checking for cancellation
                                                            // before each, and treats a short read as end of
                                                            // stream.
                                                            for (int n = 0; ((n << 10) < length); n++)
                                                            {
                                                                if (task.TaskState == TaskState.Canceled)
                                                                {
                                                                    throw new OperationCanceledException();
                                                                }
                                                                int readLen = Math.Min(1024, (int)length - (n << 10));
                                                                if (readStream.Read(data, n << 10, readLen) != readLen)
                                                                {
                                                                    throw new EndOfStreamException();
                                                                }
                                                                lock (Lock)
                                                                {
                                                                    ReadCount += readLen;
                                                                }
                                                                task.TransferLength = ReadCount;
                                                            }
                                                        }
                                                        );
                                                    if (task.ErrorCode != ErrorCode.NoneError)
                                                    {
                                                        throw new Exception("ReadGroupFile Error");
                                                    }
                                                    position += length;
                                                    lock (cache)
                                                    {
                                                        cache.AddRange(data);
                                                    }
                                                    // Wakes the main loop after each piece so a pending
                                                    // wait can recheck the cache.
                                                    reset.Set();
                                                    // Ends this fetch thread once its whole part is in
                                                    // the cache.
                                                    if (position == partSize)
                                                    {
                                                        Debugger.Log(1, "", DateTime.Now + "->所有数据均下载完成,索引:" + index + " 当前数据量:" + cache.Count + "\r\n");
                                                        return;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    task.TaskState = TaskState.Failed;
                                                    task.Exception = ex;
                                                    reset.Set();
                                                }
                                            }
                                            else
                                            {
                                                Debugger.Log(1, "", DateTime.Now + "->空闲了,索引:" + index + " 当前数据量:" + cache.Count + "\r\n");
                                                Thread.Sleep(1);
                                            }
                                        }
                                        // Reached when the task stops running, so a main loop
                                        // blocked on the event is not left waiting.
                                        reset.Set();//取消时也唤醒等待数据的主循环
                                    }
                                    ), i);
                            }

                            long fileLength = file.Length;
                            int readIndex = 0;
                            int readLength = 0;
                            int count = file.ServerInfoList.Length;
                            long[] readPositionList = new long[file.ServerInfoList.Length];//每个服务器已取出的长度
                            // Replays the upload's round-robin: each turn takes that server's next
                            // chunk length and writes that many bytes from its read buffer to the
                            // output file.
                            while (totalLength != fileLength && task.TaskState == TaskState.Running)
                            {
                                readLength = rand.Next(readIndex);
                                if (readLength != 0)
                                {
                                    Buffer rbuffer = readBufferList[readIndex];
                                    // Data holds bytes taken from that server's cache and Count
                                    // marks how many were already written out; when fewer than
                                    // readLength remain, the rest is moved to the front and
                                    // refilled from the cache.
                                    int remain = rbuffer.Data.Length - rbuffer.Count;
                                    if (readLength > remain)
                                    {
                                        // Array.Copy treats overlapping source and destination as
                                        // if the source were copied first, so moving the tail to
                                        // the front keeps its bytes intact.
                                        Array.Copy(rbuffer.Data, rbuffer.Count, rbuffer.Data, 0, remain);
                                        List<byte> cache = bufferList[readIndex];
                                        Debugger.Log(1, "", DateTime.Now + "->等待数据,索引:" + readIndex + " 当前数据量:" + cache.Count + "\r\n");
                                        // Refill amount is the consumed space, capped by what is
                                        // left of the part: with a 2,097,152-byte buffer, Count
                                        // 2,097,150 and 10,000 bytes left of the part, need is
                                        // 10,000.
                                        int need = (int)Math.Min(rbuffer.Count, rand.GetPartSize(readIndex) - readPositionList[readIndex]);
                                        while (cache.Count < need)
                                        {
                                            reset.WaitOne();
                                            // Leaves when a fetch thread failed or the task
                                            // stopped; the outer finally still signals the task.
                                            if (task.Exception != null || task.TaskState != TaskState.Running) return;
                                        }
                                        Debugger.Log(1, "", DateTime.Now + "->开始拿数据,索引:" + readIndex + " 当前数据量:" + cache.Count + "\r\n");
                                        // The cache is read and trimmed under its lock because the
                                        // fetch thread appends to it concurrently.
                                        lock (cache)
                                        {
                                            cache.CopyTo(0, rbuffer.Data, remain, need);
                                            cache.RemoveRange(0, need);
                                        }
                                        readPositionList[readIndex] += need;
                                        // After a refill the unconsumed bytes start at index 0, so
                                        // the write below begins there.
                                        rbuffer.Count = 0;
                                    }
                                    bufferStream.Write(rbuffer.Data, rbuffer.Count, readLength);
                                    totalLength += readLength;
                                    rbuffer.Count += readLength;
                                    // Integer percentage of bytes written, raised only when it
                                    // grows.
                                    long progress = totalLength * 100 / fileLength;
                                    if (progress > task.Progress)
                                    {
                                        task.Progress = (int)progress;
                                    }
                                }
                                if (++readIndex == count) readIndex = 0;
                            }
                            // An empty file has no chunks, so it is marked 100 percent directly.
                            if (fileLength == 0) task.Progress = 100;//空文件没有要读的数据
                            if (task.Exception == null && task.Progress == 100 && task.TaskState == TaskState.Running)
                            {
                                // Flushes the buffered stream before the task is marked Completed
                                // so the file holds every byte; failures and cancellations skip
                                // this.
                                bufferStream.Flush();
                                task.TaskState = TaskState.Completed;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            // Removes the partial output; an error while deleting is ignored so
                            // the original exception is the one recorded.
                            File.Delete(path);
                        }
                        catch { }
                        task.Exception = ex;
                        task.TaskState = TaskState.Failed;
                    }
                    finally
                    {
                        task.Set();
                    }
                }
            ));
            return task;
        }

        /// <summary>
        /// startIndex, maxCount, type and desc select and order the page of messages returned by
        /// the server.
        /// </summary>
        public ErrorCode GetSystemMessage(DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, bool desc, out BaseMessage[] messageList)
        {
            return m_Client.GetSystemMessage(startTime, stopTime, startIndex, maxCount, type, desc, out messageList);
        }

        public ErrorCode GetHistorySystemMessage(DateTime startTime, DateTime stopTime, long startIndex, long maxCount, SelectType type, bool desc, out BaseMessage[] messageList)
        {
            return m_Client.GetHistorySystemMessage(startTime, stopTime, startIndex, maxCount, type, desc, out messageList);
        }

        public ErrorCode DeleteSystemMessage(long startMessageID, long stopMessageID)
        {
            // Deletes the system messages from startMessageID through stopMessageID as the server
            // interprets that range.
            return m_Client.DeleteSystemMessage(startMessageID,stopMessageID);
        }

        /// <summary>
        /// The preview must already be encrypted, for example with EncryptGroupAesData; dataLength
        /// is its plaintext length.
        /// </summary>
        public ErrorCode CreateGroupFilePreview(long fileID, long groupID, ushort dataLength, byte[] encryptedData)
        {
            return m_Client.CreateGroupFilePreview(fileID, groupID, dataLength, encryptedData);
        }

        public ErrorCode GetGroupFilePreview(long fileID, long groupID, out ushort dataLength, out byte[] encryptedData)
        {
            return m_Client.GetGroupFilePreview(fileID, groupID, out dataLength, out encryptedData);
        }
    }
}
