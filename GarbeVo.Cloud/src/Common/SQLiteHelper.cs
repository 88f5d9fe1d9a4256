/*
 * Keeps one SQLite database file open on a single connection and uses it to store and read back
 * group chat records, user and group avatar images, and file preview thumbnails. The constructor
 * creates the file if it is missing and opens the connection. InitSql must run before any insert
 * or query, because the four tables are created only there. Every insert and update holds the
 * instance's write lock and every query holds its read lock, so readers run together and writers
 * run alone. Stored group message payloads are decrypted through ServerHelper.ClientManager as
 * they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using GarbeVo.Cloud.Tool;
using System.IO;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// SQLite helper
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// The path given to the constructor, kept exactly as passed.
        /// </summary>
        string _dbPath;
        /// <summary>
        /// The one connection that every command in this class runs on; it is opened in the
        /// constructor and stays open, so methods never open or close it themselves.
        /// </summary>
        SQLiteConnection connection;
        /// <summary>
        /// Each SQLiteHelper instance has its own connection and its own lock, so a new instance
        /// changes neither for one already in use.
        /// </summary>
        System.Threading.ReaderWriterLockSlim Lock;//涉及读写为了线程安全

        /// <summary>
        /// Creates the database file when it is absent, then builds the connection string from the
        /// path and opens the connection, so the instance is usable as soon as construction
        /// returns.
        /// </summary>
        public SQLiteHelper(string dataSource)
        {
            // Only an absent file is created; an existing file is opened as is, with its tables
            // and rows kept.
            if (!File.Exists(dataSource))
            {
                GarbeVo.Cloud.Tool.FileTool.CheckDirectory(dataSource);
                // CreateFile makes an empty database file; it has no tables until InitSql runs.
                SQLiteConnection.CreateFile(dataSource);
            }
            _dbPath = dataSource;

            connection = new SQLiteConnection();
            // SupportsRecursion lets a thread enter the lock again while already holding it, for
            // example taking the read lock while it holds the write lock, instead of getting a
            // LockRecursionException.
            Lock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
            // Only DataSource is set, so every other connection setting keeps the provider's
            // default.
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
            sb.DataSource = dataSource;
            connection.ConnectionString = sb.ToString();
            // An exception here, such as a path that cannot be opened, propagates out of the
            // constructor and no instance is produced.
            connection.Open();
        }

        /// <summary>
        /// 执行一个命令
        /// </summary>
        /// <param name="sql"></param>
        public bool Command(string sql)
        {
            // Runs the statement directly on the shared connection without taking Lock; it is used
            // by the Create methods for table setup.
            SQLiteCommand sqlite_cmd = new SQLiteCommand(sql, connection);
            int result = sqlite_cmd.ExecuteNonQuery();
            // ExecuteNonQuery reports a row count, and only a negative value gives false; a
            // failing statement throws instead of returning false.
            if (result < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 初始化表格系
        /// </summary>
        public void InitSql()
        {
            #region GroupMessageTable 有关群聊的文件
            // Each table is created with IF NOT EXISTS, so calling InitSql on a database that
            // already has them changes nothing and keeps their rows.
            CreateGroupMessageTable();
            #endregion

            #region 头像
            CreateHeadTable();
            #endregion

            #region 群头像
            CreateGroupHeadTable();
            #endregion

            #region 文件预览缩略图
            CreateFilePreviewTable();
            #endregion
        }

        /// <summary>
        /// 群聊消息创建表格
        /// </summary>
        public void CreateGroupMessageTable()
        {
            // The insert statements below list no column names, so their value order must follow
            // this column order exactly: id, groupId, groupName, userId, userName, time,
            // messageType, data, dataLength.
            string sql = @"CREATE TABLE IF NOT EXISTS GroupMessage(id INTEGER PRIMARY KEY,groupId long,groupName varchar,
                                         userId long,userName varchar, time DateTime, messageType varchar, data blob,dataLength integer);";
            this.Command(sql);
        }

        /// <summary>
        /// 朋友头像创建表格
        /// </summary>
        public void CreateHeadTable()
        {
            // Nothing makes userId unique, so one user can have many rows; GetHeader picks the
            // newest by id.
            string sql = @"CREATE TABLE IF NOT EXISTS headTable(id INTEGER PRIMARY KEY,userId long, img blob);";
            this.Command(sql);
        }

        /// <summary>
        /// 群头像创建表格
        /// </summary>
        public void CreateGroupHeadTable()
        {
            string sql = @"CREATE TABLE IF NOT EXISTS groupHeadTable(id INTEGER PRIMARY KEY,groupId long, img blob);";
            this.Command(sql);
        }

        /// <summary>
        /// 文件预览图创建表格
        /// </summary>
        public void CreateFilePreviewTable()
        {
            // imgLength is stored next to img so readers get the length without measuring the
            // blob; nothing makes fileId unique.
            string sql = @"CREATE TABLE IF NOT EXISTS filePreviewTable(id INTEGER PRIMARY KEY,groupId long, userId long, fileId long, imgLength integer, img blob);";
            this.Command(sql);
        }

        /// <summary>
        /// 将信息插入到数据库 新的群聊信息
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.GroupMessage messgae)
        {
            // The write lock covers building and running the command, so no query sees the table
            // while this insert is running and no other write runs at the same time.
            Lock.EnterWriteLock();
            try
            {
                // Passing null for the INTEGER PRIMARY KEY column makes SQLite assign the next
                // rowid, so ids grow with insertion order, which the queries below use for
                // newest-first ordering.
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                // Each @ placeholder in the statement gets one parameter with the same name, in
                // the same order as the columns.
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                // The type is stored as text from ToString, and the queries compare it with the
                // strings "GroupMessage" and "JoinGroup", so those texts must keep matching what
                // ToString produces.
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // The payload is stored as given, and its length goes in a separate column that
                // the readers pass to the decryption call.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = messgae.EncryptedMessage;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = messgae.EncryptedMessageLength;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                // Releasing in finally keeps the lock from being held forever when ExecuteNonQuery
                // throws.
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库 申请入群
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.JoinGroup messgae)
        {
            Lock.EnterWriteLock();
            try
            {
                // Same row layout as a chat message; only the payload source differs.
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // For a join request the stored payload is EncryptedAnswer and its length;
                // GetGroupJoinMessage reads these rows back.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = messgae.EncryptedAnswer;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = messgae.EncryptedAnswerLength;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库 群主同意入群
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.AllowJoin messgae)
        {
            Lock.EnterWriteLock();
            try
            {
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // For an approval the stored payload is EncryptedKey with EncryptedKeyLength.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = messgae.EncryptedKey;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = messgae.EncryptedKeyLength;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库 群主拒绝入群
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.RefusedJoin messgae)
        {
            Lock.EnterWriteLock();
            try
            {
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // For a refusal the stored payload is EncryptedGrounds with
                // EncryptedGroundsLength.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = messgae.EncryptedGrounds;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = messgae.EncryptedGroundsLength;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库 群主踢人
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.ExpelledGroup messgae)
        {
            Lock.EnterWriteLock();
            try
            {
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // An expulsion carries no payload, so data is stored as null and dataLength as 0.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = null;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = 0;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库 成员退群
        /// </summary>
        /// <param name="messgae"></param>
        public void InsertGroupMessage(GPClient.Message.ExitGroup messgae)
        {
            Lock.EnterWriteLock();
            try
            {
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = messgae.GroupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = messgae.GroupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = messgae.UserID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = messgae.UserNikeName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = messgae.CreationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messgae.MessageType.ToString();
                // Leaving a group also stores no payload: data is null and dataLength is 0.
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = null;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = 0;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将信息插入到数据库
        /// </summary>
        public void InsertGroupMessage(long groupID, string groupName, long userID, string userNickName, DateTime creationTime, string messageType, byte[] encryptedMessage, int encryptedMessageLength)
        {
            // Takes the fields one by one instead of as a message object; messageType is stored
            // exactly as passed, so only "GroupMessage" rows are picked up by the paged reader and
            // only "JoinGroup" rows by GetGroupJoinMessage.
            Lock.EnterWriteLock();
            try
            {
                string sql = @"insert into GroupMessage values(null,@GroupID,@GroupName,@UserID,@UserNikeName,@CreationTime,@MessageType,@DataBytes,@DataLength)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("GroupID", DbType.UInt64).Value = groupID;
                sql_cmd.Parameters.Add("GroupName", DbType.String).Value = groupName;
                sql_cmd.Parameters.Add("UserID", DbType.UInt64).Value = userID;
                sql_cmd.Parameters.Add("UserNikeName", DbType.String).Value = userNickName;
                sql_cmd.Parameters.Add("CreationTime", DbType.DateTime).Value = creationTime;
                sql_cmd.Parameters.Add("MessageType", DbType.String).Value = messageType;
                sql_cmd.Parameters.Add("DataBytes", DbType.Binary).Value = encryptedMessage;
                sql_cmd.Parameters.Add("DataLength", DbType.UInt32).Value = encryptedMessageLength;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将头像插入到数据库
        /// </summary>
        public void InsertHeadImg(long id, byte[] bytes)
        {
            Lock.EnterWriteLock();
            try
            {
                // Each call adds a new row and keeps older images for the same user; readers take
                // the highest ids first.
                string sql = @"insert into headTable values(null,@ID,@imgBytes)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("ID", DbType.UInt64).Value = id;
                sql_cmd.Parameters.Add("imgBytes", DbType.Binary).Value = bytes;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 将文件预览图插入到数据库
        /// </summary>
        public void InsertFilePreviewImg(long groupId, long userId, long fileId, int len, byte[] bytes)
        {
            Lock.EnterWriteLock();
            try
            {
                // Always inserts a new row, even when a preview for the same file exists;
                // FilePreviewIsExist is the check, and UpdateFilePreviewImg the way to replace an
                // image.
                string sql = @"insert into filePreviewTable values(null,@groupId,@userId,@fileId,@len,@imgBytes)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("groupId", DbType.UInt64).Value = groupId;
                sql_cmd.Parameters.Add("userId", DbType.UInt64).Value = userId;
                sql_cmd.Parameters.Add("fileId", DbType.UInt64).Value = fileId;
                sql_cmd.Parameters.Add("len", DbType.Int32).Value = len;
                sql_cmd.Parameters.Add("imgBytes", DbType.Binary).Value = bytes;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 更新数据库中的文件预览图
        /// </summary>
        public void UpdateFilePreviewImg(long fileId, int len, byte[] bytes)
        {
            Lock.EnterWriteLock();
            try
            {
                // Matches on fileId alone, so every row with that fileId is changed whatever its
                // groupId and userId.
                string sql = @"update filePreviewTable set imgLength = @len,img = @imgBytes where fileId=@fileId";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("len", DbType.Int32).Value = len;
                sql_cmd.Parameters.Add("imgBytes", DbType.Binary).Value = bytes;
                sql_cmd.Parameters.Add("fileId", DbType.UInt64).Value = fileId;
                // When no row has this fileId, the statement changes nothing and no row is
                // inserted.
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 判断文件预览图是否已存在
        /// </summary>
        public bool FilePreviewIsExist(long groupId, long userId, long fileId)
        {
            // The read lock lets several queries run at once and blocks only while a writer holds
            // the lock.
            Lock.EnterReadLock();
            try
            {
                // The three ids are long values written into the text as decimal numbers, so the
                // filter needs all three to match.
                string sql = "select count(*) from filePreviewTable where groupId=" + groupId + " and userId=" + userId + " and fileId=" + fileId;
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                // SQLite returns count(*) as a 64-bit integer, which is why the result is cast to
                // long; any match count above zero gives true.
                return (long)sql_cmd.ExecuteScalar() > 0;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 判断文件预览图是否已存在
        /// </summary>
        public bool FilePreviewIsExist(long fileId)
        {
            Lock.EnterReadLock();
            try
            {
                // Same check keyed only on fileId, matching the key UpdateFilePreviewImg uses.
                string sql = "select count(*) from filePreviewTable where fileId=" + fileId;
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                return (long)sql_cmd.ExecuteScalar() > 0;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 从数据库中获取文件预览图
        /// </summary>
        public bool GetFilePreview(long groupId, long userId, long fileId, out int len, out byte[] data)
        {
            Lock.EnterReadLock();
            try
            {
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // With no ORDER BY, when several rows match, whichever row SQLite returns first is
                // the one used.
                string sql = "select imgLength,img from filePreviewTable where groupId=" + groupId + " and userId=" + userId + " and fileId=" + fileId;
                sql_cmd.CommandText = sql;
                // The reader is closed as soon as the row is read, or when none is found.
                using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
                {
                    // Only the first row is read; a query with no matching row skips to the
                    // defaults below.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            len = reader.GetInt32(0);
                            // A null img value gives data = null while the method still returns
                            // true.
                            data = reader.GetValue(1) as byte[];
                            return true;
                        }
                    }
                }
                // The out parameters have to be assigned on every path, so a miss returns length
                // 0, null data and false.
                len = 0;
                data = null;
                return false;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 从数据库中获取文件预览图
        /// </summary>
        public bool GetFilePreview(long fileId, out int len, out byte[] data)
        {
            Lock.EnterReadLock();
            try
            {
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // Looks up by fileId alone; when that id has rows under several groups or users,
                // any one of them may be returned.
                string sql = "select imgLength,img from filePreviewTable where fileId=" + fileId;
                sql_cmd.CommandText = sql;
                using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            len = reader.GetInt32(0);
                            data = reader.GetValue(1) as byte[];
                            return true;
                        }
                    }
                }
                len = 0;
                data = null;
                return false;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 将群头像插入到数据库
        /// </summary>
        public void InsertGroupHeadImg(long id, byte[] bytes)
        {
            Lock.EnterWriteLock();
            try
            {
                // Like InsertHeadImg, each call appends a row, so a group can have many stored
                // images.
                string sql = @"insert into groupHeadTable values(null,@ID,@imgBytes)";
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                sql_cmd.CommandText = sql;
                sql_cmd.Parameters.Add("ID", DbType.UInt64).Value = id;
                sql_cmd.Parameters.Add("imgBytes", DbType.Binary).Value = bytes;
                sql_cmd.ExecuteNonQuery();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 从数据库中获取头像
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<byte[]> GetHeader(int count, long id)
        {
            Lock.EnterReadLock();
            try
            {
                List<byte[]> headers = new List<byte[]>();
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // SQLite column names are case-insensitive, so userid matches the userId column;
                // LIMIT 0,count means skip 0 rows and take count, so with ids 4, 7 and 9 for a
                // user and count 2 the rows are 9 and 7.
                string sql = "select * from headTable where userid=" + id + " order by id desc, id limit 0," + count;
                sql_cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql_cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                // Rows are added in query order, so the list is newest first, unlike the message
                // readers, which reverse it.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow drow = dt.Rows[i];
                    // A row whose img is null adds a null entry, so the list length equals the row
                    // count.
                    headers.Add(drow["img"] as byte[]);
                }
                return headers;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 从数据库中获取群头像
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<byte[]> GetGroupHeader(int count, long id)
        {
            Lock.EnterReadLock();
            try
            {
                List<byte[]> headers = new List<byte[]>();
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // Same newest-first selection as GetHeader, filtered by groupId in groupHeadTable.
                string sql = "select * from groupHeadTable where groupId=" + id + " order by id desc, id limit 0," + count;
                sql_cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql_cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow drow = dt.Rows[i];
                    headers.Add(drow["img"] as byte[]);
                }
                return headers;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 从数据库中获取群聊消息
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<GarbeVo.Cloud.Model.GroupMessageInfo> GetGroupMessage(int count, long groupId)
        {
            Lock.EnterReadLock();
            try
            {
                List<GarbeVo.Cloud.Model.GroupMessageInfo> messages = new List<Model.GroupMessageInfo>();
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // Selects rows of every message type for the group, newest count rows by id; the
                // type is copied into SysMessageType for each row.
                string sql = "select * from GroupMessage where groupid=" + groupId + " order by id desc, id limit 0," + count;
                sql_cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql_cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                // Walking the table backward turns newest-first into oldest-first; with ids 1 to
                // 10 and count 3 the query gives 10, 9, 8 and the list comes out as 8, 9, 10.
                for (int i = dt.Rows.Count - 1; i >= 0; --i)
                {
                    DataRow drow = dt.Rows[i];
                    try
                    {
                        {
                            GarbeVo.Cloud.Model.GroupMessageInfo info = new Model.GroupMessageInfo();
                            info.SysMessageType = drow["messageType"].ToString();
                            // These casts need the values to come back as Int64 and DateTime; a
                            // row that does not match throws and is skipped by the catch below.
                            info.GroupID = (long)drow["groupId"];
                            info.GroupName = drow["groupName"].ToString();
                            info.UserID = (long)drow["userId"];
                            info.UserNikeName = drow["userName"].ToString();
                            info.CreationTime = (DateTime)drow["time"];
                            long datalen = (long)drow["dataLength"];
                            byte[] datas;
                            // Decrypts with the stored length using the group id, and the plain
                            // bytes come back in datas.
                            ServerHelper.ClientManager.DecryptGroupAesData(info.GroupID, drow["data"] as byte[], (int)datalen, out datas);
                            // The plain bytes are decoded as UTF-8 text; when the decrypt step or
                            // this decoding throws, the row is logged to the console and left out,
                            // so the list can hold fewer than count entries.
                            info.MessageStr = System.Text.Encoding.UTF8.GetString(datas);
                            messages.Add(info);

                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.Message + "\n" + ex.StackTrace); }
                }
                return messages;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }
        /// <summary>
        /// 获取群成员验证的消息列表
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<GarbeVo.Cloud.Model.GroupMessageInfo> GetGroupJoinMessage(int count)
        {
            Lock.EnterReadLock();
            try
            {
                List<GarbeVo.Cloud.Model.GroupMessageInfo> messages = new List<Model.GroupMessageInfo>();
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // Not filtered by group: it returns the newest count join-request rows across all
                // groups, oldest first.
                string sql = "select * from GroupMessage where messageType='JoinGroup' order by id desc, id limit 0," + count;
                sql_cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql_cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                for (int i = dt.Rows.Count - 1; i >= 0; --i)
                {
                    DataRow drow = dt.Rows[i];
                    try
                    {
                        {
                            GarbeVo.Cloud.Model.GroupMessageInfo info = new Model.GroupMessageInfo();
                            info.SysMessageType = drow["messageType"].ToString();
                            info.GroupID = (long)drow["groupId"];
                            info.GroupName = drow["groupName"].ToString();
                            info.UserID = (long)drow["userId"];
                            info.UserNikeName = drow["userName"].ToString();
                            info.CreationTime = (DateTime)drow["time"];
                            // The row id is kept so that a caller can refer to this exact stored
                            // request.
                            info.ID = (long)drow["id"];
                            long datalen = (long)drow["dataLength"];
                            byte[] datas;
                            // The answer of a join request is encrypted with the group's RSA public key.
                            ServerHelper.ClientManager.DecryptGroupRsaData(info.GroupID, drow["data"] as byte[], (int)datalen, out datas);
                            // Rows whose decryption or decoding throws are logged and skipped, as
                            // in GetGroupMessage.
                            info.MessageStr = System.Text.Encoding.UTF8.GetString(datas);
                            messages.Add(info);

                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.Message + "\n" + ex.StackTrace); }
                }
                return messages;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 从数据库中分页获取群聊消息
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<GarbeVo.Cloud.Model.GroupMessageInfo> GetGroupMessage(int startIndex, int count, long groupId)
        {
            Lock.EnterReadLock();
            try
            {
                List<GarbeVo.Cloud.Model.GroupMessageInfo> messages = new List<Model.GroupMessageInfo>();
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // LIMIT startIndex,count skips the newest startIndex rows; with ids 1 to 10,
                // startIndex 3 and count 3 the query gives 7, 6, 5 and the loop returns 5, 6, 7.
                string sql = "select * from GroupMessage where groupid=" + groupId + " order by id desc, id limit " + startIndex + "," + count;
                sql_cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql_cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                for (int i = dt.Rows.Count - 1; i >= 0; --i)
                {
                    DataRow drow = dt.Rows[i];
                    // Rows of other types use up places in the page but are dropped, so a page can
                    // be shorter than count even when more rows exist.
                    if (drow["messageType"].ToString() == "GroupMessage")
                    {
                        try
                        {
                            GarbeVo.Cloud.Model.GroupMessageInfo info = new Model.GroupMessageInfo();

                            info.GroupID = (long)drow["groupId"];
                            info.GroupName = drow["groupName"].ToString();
                            info.UserID = (long)drow["userId"];
                            info.UserNikeName = drow["userName"].ToString();
                            info.CreationTime = (DateTime)drow["time"];
                            long datalen = (long)drow["dataLength"];
                            byte[] datas;
                            ServerHelper.ClientManager.DecryptGroupAesData(info.GroupID, drow["data"] as byte[], (int)datalen, out datas);
                            info.MessageStr = System.Text.Encoding.UTF8.GetString(datas);
                            messages.Add(info);
                        }
                        catch (Exception ex) { Console.WriteLine(ex.Message + "\n" + ex.StackTrace); }
                    }
                }
                // Pages are counted in rows of every type, while only "GroupMessage" rows are
                // returned, so GetGroupMessageCount and these pages can differ.
                return messages;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 得到群聊消息的数目
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public int GetGroupMessageCount(long groupId)
        {
            // Set before the try so that a failed query leaves 0 as the result.
            int count = 0;
            Lock.EnterReadLock();
            try
            {
                SQLiteCommand sql_cmd = new SQLiteCommand(connection);
                // Counts rows of every message type in the group, not only chat messages.
                string sql = "select count(1) from GroupMessage where groupid=" + groupId;
                sql_cmd.CommandText = sql;
                // Convert.ToInt32 narrows the 64-bit count; a count above int.MaxValue throws, and
                // the empty catch then leaves 0.
                count = Convert.ToInt32(sql_cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Lock.ExitReadLock();
            }
            // An exception in the query is swallowed and reported as 0, the same value as a group
            // with no rows.
            return count;
        }
    }
}
