/*
 * Keeps the signed-in user's session in one shared ServerHelper instance: the server client, local
 * cache paths, transfer and operation history, the local message database and an image cache. The
 * static constructor creates the server client. UserId must be set before InitServer runs.
 * InitServer builds every per-user path, opens the message database, refreshes the server lists
 * and the root folder, and loads the saved histories; it returns false on any exception. After
 * that, GetSystemMessgae polls the server every second on a background thread and stores
 * group-related messages in SQLite, and SaveConfig writes the two histories back to the paths
 * InitServer set.
 */
using GPClient;
using GPClient.Entity;
using GPClient.Message;
using GPProtocol;
using GPProtocol.Entity;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.Tool;
using GarbeVo.Cloud.ViewModelUC.MessageAction;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 服务器信息存储，包括磁盘图片
    /// </summary>
    public class ServerHelper
    {
        //线程池n
        const int taskCount = 5;
        /// <summary>
        /// 操作客户端
        /// </summary>
        public static ClienManager ClientManager;
        /// <summary>
        /// 服务器信息存储
        /// </summary>
        public static readonly ServerHelper Server = new ServerHelper();
        /// <summary>
        /// 当前用户ID
        /// </summary>
        public static long UserId;
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static ClientUserInfo CurrentUser = new ClientUserInfo();
        /// <summary>
        /// 传输完成存储文件路径
        /// </summary>
        public string finishPath;
        /// <summary>
        /// 网盘操作历史纪录存储路径
        /// </summary>
        public string diskOperatePath;

        #region 客户端缓存路径
        /// <summary>
        /// 头像大图缓存路径
        /// </summary>
        public string userHeadBigImagePath;

        /// <summary>
        /// Folder for middle-size avatars, shared by all users under AllUsers; InitCacheDataPath
        /// sets it, and both header download methods write &lt;id&gt;.jpg or &lt;id&gt;_group.jpg
        /// files into it.
        /// </summary>
        public string userHeadMiddleImagePath;

        /// <summary>
        /// Folder for original-size avatars, shared by all users; the header download methods write
        /// into it when PreviewOriginalSize is requested.
        /// </summary>
        public string userHeadOriginalImagePath;

        /// <summary>
        /// Folder for small avatars, shared by all users; the header download methods write into it
        /// when PreviewSmallSize is requested.
        /// </summary>
        public string userHeadSmallImagePath;

        /// <summary>
        /// 历史头像存储路径
        /// </summary>
        public string editHistoryHeadPath;
        /// <summary>
        /// 同步文件夹路径
        /// </summary>
        public string syncFolderPath;
        /// <summary>
        /// 下载文件存储路径
        /// </summary>
        public string downLoadFilePath;
        #endregion

        /// <summary>
        /// 默认图片文件
        /// </summary>
        public static BitmapImage DefaultHeadImage = new BitmapImage(new Uri("pack://application:,,,/GarbeVo.Cloud.Resources;component/Images/header.png", UriKind.Absolute));
        /// <summary>
        /// 本地消息数据库
        /// </summary>
        public static SQLiteHelper sqlHelper;
        /// <summary>
        /// 图片缓存
        /// </summary>
        public static Cache<string, BitmapSource> ImageCache;
        /// <summary>
        /// 获取文件图片的工作线程
        /// </summary>
        public static WorkThread<long, GetFileImageWork> GetFileImageWorkThread;
        /// <summary>
        /// 上传队列
        /// </summary>
        public ObservableCollection<object> UploadQueue
        {
            get
            {
                return uploadQueue;
            }
            set
            {
                uploadQueue = value;

            }
        }

        /// <summary>
        /// Null until InitServer assigns an empty collection, so code that reads UploadQueue before
        /// a successful InitServer gets null; as an ObservableCollection it reports adds and
        /// removes to bound views.
        /// </summary>
        ObservableCollection<object> uploadQueue = null;
        /// <summary>
        /// 下载队列
        /// </summary>
        public ObservableCollection<object> DownloadQueue
        {
            get
            {
                return downloadQueue;
            }
            set
            {
                downloadQueue = value;

            }
        }

        /// <summary>
        /// Null until InitServer assigns an empty collection, in the same way as the upload queue.
        /// </summary>
        ObservableCollection<object> downloadQueue = null;
        /// <summary>
        /// 传输完成列表
        /// </summary>
        public ObservableCollection<TaskFinish> TransferFinishList
        {
            get
            {
                return transferFinishList;
            }
            set
            {
                transferFinishList = value;

            }
        }

        /// <summary>
        /// Null until InitServer loads it from finishPath, or creates an empty one when
        /// deserialization yields null; SaveConfig writes it back to finishPath.
        /// </summary>
        ObservableCollection<TaskFinish> transferFinishList = null;
        /// <summary>
        /// 网盘操作历史
        /// </summary>
        public ObservableCollection<DiskOperate> DiskOperateHistory
        {
            get
            {
                return diskOperateHistory;
            }
            set
            {
                diskOperateHistory = value;

            }
        }

        /// <summary>
        /// Null until InitServer loads it from userDiskOperateHistory, or creates an empty one when
        /// deserialization yields null; SaveConfig writes it back to the same file.
        /// </summary>
        ObservableCollection<DiskOperate> diskOperateHistory = null;

        /// <summary>
        /// 默认上传到多云
        /// </summary>
        public bool isDefaultMultiCloud = false;
        /// <summary>
        /// 默认上传到多云的配置路径
        /// </summary>
        public string isDefaultMultiCloudPath;
        /// <summary>
        /// 数据服务器客户端
        /// </summary>
        public ObservableCollection<ClientServerInfo> DiskClientServerInfo
        {
            get
            {
                return diskClientServerInfo;
            }
            set
            {
                diskClientServerInfo = value;
            }
        }
        /// <summary>
        /// 系统消息通知事件
        /// </summary>
        public event SystemMessageEventHandle SystemMessageEvent;

        /// <summary>
        /// 消息数据库文件
        /// </summary>
        public string dbPath;
        public string logPath;
        /// <summary>
        /// 用户列表文件
        /// </summary>
        public string userListPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GarbevoData\\AllUsers\\loginHistory.bin";
        /// <summary>
        /// 已使用过的服务列表
        /// </summary>
        public List<ClientServerInfo> LSClientSErverInfos = new List<ClientServerInfo>();
        /// <summary>
        /// Builds every local path under the Personal folder. The avatar folders and the head
        /// history folder are shared under AllUsers. Downloads, disk history, cloud config, the
        /// finish list, the multi-cloud flag, the sync folder and message.db sit under a folder
        /// named by UserId, so UserId must be set first; for UserId 42, dbPath becomes
        /// Personal\GarbevoData\42\message.db. This method also creates sqlHelper, ImageCache and
        /// GetFileImageWorkThread, so those stay null until it has run.
        /// </summary>
        private void InitCacheDataPath()
        {
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            userHeadBigImagePath = dataPath + "\\GarbevoData\\AllUsers\\Images\\HeadImage\\Big\\";
            FileTool.CheckDirectory(userHeadBigImagePath);

            userHeadMiddleImagePath = dataPath + "\\GarbevoData\\AllUsers\\Images\\HeadImage\\Middle\\";
            FileTool.CheckDirectory(userHeadMiddleImagePath);

            userHeadOriginalImagePath = dataPath + "\\GarbevoData\\AllUsers\\Images\\HeadImage\\Original\\";
            FileTool.CheckDirectory(userHeadOriginalImagePath);

            userHeadSmallImagePath = dataPath + "\\GarbevoData\\AllUsers\\Images\\HeadImage\\Small\\";
            FileTool.CheckDirectory(userHeadSmallImagePath);

            //下载文件存储路径
            downLoadFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GarbevoData\\" + UserId + "\\DownloadFile";
            FileTool.CheckFolder(downLoadFilePath);

            // CheckDirectory receives a file path here, so it creates only the containing
            // Disk folder. The history file itself is written later by SaveConfig.
            userDiskOperateHistory = dataPath + "\\GarbevoData\\" + UserId + "\\Disk\\OperateHistory.bin";
            FileTool.CheckDirectory(userDiskOperateHistory);
            //默认配置多云共存
            cloudConfigConfigPaht = dataPath + "\\GarbevoData\\" + UserId + "\\Disk\\CloudConfigConfigPaht.bin";
            FileTool.CheckDirectory(cloudConfigConfigPaht);
            finishPath = dataPath + "\\GarbevoData\\" + UserId + "\\Disk\\Finish.bin";
            dbPath = dataPath + "\\GarbevoData\\" + UserId + "\\message.db";
            // The database file is per user, so each run replaces the shared sqlHelper with one
            // opened on the current UserId's message.db, and InitSql prepares it before any
            // message is inserted.
            sqlHelper = new SQLiteHelper(dbPath);
            sqlHelper.InitSql();
            LogHelper.WriteLinInfo("初始化本地数据库");
            FileTool.CheckDirectory(finishPath);
            GetFileImageWorkThread = new WorkThread<long, GetFileImageWork>(8);
            ImageCache = new Cache<string, BitmapSource>();
            editHistoryHeadPath = dataPath + "\\GarbevoData\\historyHead\\";
            FileTool.CheckDirectory(editHistoryHeadPath);

            isDefaultMultiCloudPath = dataPath + "\\GarbevoData\\" + UserId + "\\Disk\\isDefaultMultiCloudPath.txt";
            syncFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GarbevoData\\" + UserId + "\\syncFolderPath.bin";
            FileTool.CheckDirectory(isDefaultMultiCloudPath);
            // The flag is stored as plain text. A missing file is created holding "false", and
            // text that bool.TryParse rejects also gives false, so isDefaultMultiCloud is true
            // only when the file holds a parseable true.
            if (!File.Exists(isDefaultMultiCloudPath))
            {//没有
                File.WriteAllText(isDefaultMultiCloudPath, "false");
                isDefaultMultiCloud = false;
            }
            else
            {
                string str = File.ReadAllText(isDefaultMultiCloudPath);
                bool value = false;
                if (bool.TryParse(str, out value))
                {
                    isDefaultMultiCloud = value;
                }
                else
                {
                    isDefaultMultiCloud = false;
                }

            }

        }
        /// <summary>
        /// Per-user file holding a binary-serialized List&lt;DataServerType&gt;; DeDataServerType
        /// reads it, and InitCacheDataPath creates its containing folder.
        /// </summary>
        public string cloudConfigConfigPaht;
        /// <summary>
        /// Maps each saved DataServerType id to the data server with the same ServerID in
        /// ClientManager.DataServerList, so it needs UpdateDataServerList to have run first, as
        /// InitServer does. The results are appended to LSClientSErverInfos without clearing it, so
        /// a second call adds the same entries again.
        /// </summary>
        public void DeDataServerType()
        {
            List<DataServerType> fresh = SerialTool.DeSerialByBinary<List<DataServerType>>(cloudConfigConfigPaht);
            // When deserialization yields null, nothing is added and the list keeps whatever it
            // held.
            if (fresh != null)
            {
                foreach (var item in fresh)
                {
                    // FirstOrDefault gives null for an id that has no matching server, and that
                    // null is added to the list as well.
                    LSClientSErverInfos.Add(ClientManager.DataServerList.FirstOrDefault(x => x.ServerID == item.Id));
                }
            }
        }
        /// <summary>
        /// 网络状态检测
        /// </summary>
        public static void SetNetWorkState()
        {
        }
        /// <summary>
        /// Count of consecutive failed pings. It is shared by every caller of CheckNetworkStatus,
        /// and any successful ping resets it to zero.
        /// </summary>
        private static int timeOutTimes = 0;
        /// <summary>
        /// 多次网络检测
        /// </summary>
        /// <returns></returns>
        public static bool CheckNetworkStatus()
        {
            //检查网络状态
            bool isNetworkConnected = false;
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // When no interface is up, the method reports offline immediately and does not ping.
            // Otherwise it pings the user server with a 3000 ms timeout, so one call can take up
            // to about 3 seconds.
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable)
            {//网络可用判断
                //ping测试网络是否正常
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "Test Data!";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 3000;
                string host = ConstDefine.UserServerAddress;
                PingReply reply = null;
                try
                {
                    // Any exception from Send is swallowed and leaves reply null, which then
                    // counts as a failed ping.
                    reply = pingSender.Send(host, timeout, buffer, options);
                }
                catch
                {
                }
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    isNetworkConnected = true;
                    timeOutTimes = 0;
                }
                else
                {//超时连续没有Ping通8次，认为网络不可达 时间大概是22秒
                    timeOutTimes++;
                    // Short outages are tolerated. Failures 1 to 7 in a row still report
                    // connected, because the count after the increment is below 8; the 8th
                    // consecutive failure and every later one report disconnected until a ping
                    // succeeds.
                    if (timeOutTimes < 8)
                    {
                        isNetworkConnected = true;
                    }
                    else
                    {
                        isNetworkConnected = false;
                    }
                }
            }
            else
            {
                // This branch leaves timeOutTimes unchanged, so failures counted before the
                // network went away still count once it returns.
                isNetworkConnected = false;
            }
            return isNetworkConnected;
        }


        /// <summary>
        /// Runs once before the first use of any ServerHelper member, after the static field
        /// initializers such as Server, CurrentUser and DefaultHeadImage. It connects the shared
        /// client to the user server on port 9999. If construction throws, a message box shows the
        /// error and ClientManager stays null, so any later call through it throws.
        /// </summary>
        static ServerHelper()
        {
            //服务器信息
            try
            {
                ClientManager = new ClienManager(ConstDefine.UserServerAddress, 9999);
            }
            catch (Exception exp)
            {
                ShowHelper.MessageBoxDialog("static ServerHelper", exp.Message, MsgBoxBtn.Ok);
            }


        }
        /// <summary>
        /// 消息获取
        /// </summary>
        public void GetSystemMessgae()
        {

            // Starts an endless polling loop on a background thread, which does not keep the
            // process alive once the foreground threads end. Each pass requests messages up to
            // DateTime.Now with the fixed arguments shown. Calling this method again starts a
            // second, independent loop.
            Thread thread = new Thread(() =>
            {

                while (true)
                {
                    try
                    {
                        BaseMessage[] messages = null;
                        ErrorCode errocode = ErrorCode.NonContent;
                        errocode = ClientManager.GetSystemMessage(DateTime.MinValue, DateTime.Now, 0, 100, GPProtocol.Entity.SelectType.IncludeTime, true, out messages);
                        if (errocode == ErrorCode.Successed && messages != null)
                        {
                            foreach (var message in messages)
                            {
                                //消息持久化
                                Console.WriteLine(message.CreationTime.ToString() + "\t" + message.MessageID + "\t" + message.MessageType.ToString());
                                // Six message kinds are matched by MessageType, and all six are
                                // stored through InsertGroupMessage; other types are only written
                                // to the console.
                                if (message.MessageType == SystemMessageType.GroupMessageType)
                                {
                                    // Group chat messages are stored first and then raised to the
                                    // open chats, if any.
                                    sqlHelper.InsertGroupMessage((GroupMessage)message);
                                    //消息通知
                                    SystemMessageEventHandle handler = SystemMessageEvent;
                                    // The handler is copied to a local first so that a subscriber
                                    // removed between the null check and the call cannot leave a
                                    // null delegate. Handlers run on this polling thread, not on
                                    // the UI thread.
                                    if (handler != null)
                                    {
                                        handler((BaseGroupUserMessage)message);
                                    }
                                }
                                if (message.MessageType == SystemMessageType.JoinGroup)
                                {
                                    sqlHelper.InsertGroupMessage((JoinGroup)message);
                                }
                                if (message.MessageType == SystemMessageType.AllowJoin)
                                {
                                    sqlHelper.InsertGroupMessage((AllowJoin)message);
                                }
                                if (message.MessageType == SystemMessageType.RefusedJoin)
                                {
                                    sqlHelper.InsertGroupMessage((RefusedJoin)message);

                                }
                                if (message.MessageType == SystemMessageType.ExpelledGroup)
                                {
                                    sqlHelper.InsertGroupMessage((ExpelledGroup)message);
                                }
                                if (message.MessageType == SystemMessageType.ExitGroup)
                                {
                                    sqlHelper.InsertGroupMessage((ExitGroup)message);
                                }
                            }
                            // NetworkState is set true only after a successful fetch; a failed
                            // fetch or an exception leaves it unchanged.
                            CustomViewModel.NetworkState = true;
                        }
                    }
                    catch (Exception exsys)
                    {
                        Console.WriteLine(exsys.ToString() + "\n");
                    }
                    finally
                    {
                        // Sleeping in finally keeps the one-second pace after an exception too, so
                        // a failing server is retried once a second rather than in a tight loop.
                        Thread.Sleep(1000);
                    }
                }
            })
            { IsBackground = true };//后台线程
            thread.Start();
        }
        /// <summary>
        /// 聊天消息获取
        /// </summary>
        public void GetHistoryMessage()
        {
            // A one-shot history fetch with the same storage rules as the polling loop. An
            // exception is logged like the polling loop's, and the messages after it are not
            // stored.
            try
            {
                BaseMessage[] messages = null;
                ErrorCode errocode = ErrorCode.NonContent;
                // Uses GetHistorySystemMessage with the same time range and arguments as the
                // polling loop, on the caller's thread.
                errocode = ClientManager.GetHistorySystemMessage(DateTime.MinValue, DateTime.Now, 0, 100, GPProtocol.Entity.SelectType.IncludeTime, true, out messages);
                if (errocode == ErrorCode.Successed && messages != null)
                {
                    foreach (var message in messages)
                    {
                        //消息持久化
                        Console.WriteLine(message.CreationTime.ToString() + "\t" + message.MessageID + "\t" + message.MessageType.ToString());
                        if (message.MessageType == SystemMessageType.GroupMessageType)
                        {
                            sqlHelper.InsertGroupMessage((GroupMessage)message);
                            //消息通知
                            SystemMessageEventHandle handler = SystemMessageEvent;
                            if (handler != null)
                            {
                                // Unlike in the polling loop, subscribers run on whichever thread
                                // called GetHistoryMessage.
                                handler((BaseGroupUserMessage)message);
                            }
                        }
                        if (message.MessageType == SystemMessageType.JoinGroup)
                        {
                            sqlHelper.InsertGroupMessage((JoinGroup)message);
                        }
                        if (message.MessageType == SystemMessageType.AllowJoin)
                        {
                            sqlHelper.InsertGroupMessage((AllowJoin)message);
                        }
                        if (message.MessageType == SystemMessageType.RefusedJoin)
                        {
                            sqlHelper.InsertGroupMessage((RefusedJoin)message);
                        }
                        if (message.MessageType == SystemMessageType.ExpelledGroup)
                        {
                            sqlHelper.InsertGroupMessage((ExpelledGroup)message);
                        }
                        if (message.MessageType == SystemMessageType.ExitGroup)
                        {
                            sqlHelper.InsertGroupMessage((ExitGroup)message);
                        }

                    }
                    CustomViewModel.NetworkState = true;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString() + "\n");
            }
        }
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="message"></param>
        public void MessageRegister(BaseMessage message)
        {

            // Maps a message type to a class by name. For example, MessageType JoinGroup resolves
            // to GarbeVo.Cloud.ViewModelUC.MessageAction.JoinGroupMessageAction. A name that is
            // not assembly-qualified makes Type.GetType search only the calling assembly and
            // mscorlib, and a type with no matching class is silently ignored.
            SystemMessageType type = message.MessageType;
            string typeName = "GarbeVo.Cloud.ViewModelUC.MessageAction." + type.ToString() + "MessageAction";
            Type actionType = Type.GetType(typeName);
            if (actionType != null)
            {
                // The resolved class must derive from BaseGroupMessageAction and have a
                // constructor that takes this message; otherwise the cast or CreateInstance
                // throws.
                object[] constructs = new object[] { message };
                // Dispatcher.Invoke runs the action synchronously on the UI thread, so this method
                // blocks until MessageAction returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BaseGroupMessageAction action = (BaseGroupMessageAction)Activator.CreateInstance(actionType, constructs);
                    action.MessageAction();
                }), null);
            }
        }
        /// <summary>
        /// 配置文件保存
        /// </summary>
        public static void SaveConfig()
        {
            // Both the collections and their paths are set by InitServer, so this depends on
            // InitServer having run. The finish list goes to finishPath and the operation history
            // to userDiskOperateHistory.
            SerialTool.SerialByBinary(Server.TransferFinishList, Server.finishPath);
            SerialTool.SerialByBinary(Server.DiskOperateHistory, Server.userDiskOperateHistory);

        }
        /// <summary>
        /// 用户网盘操作历史存储路径
        /// </summary>
        public string userDiskOperateHistory;
        /// <summary>
        /// 是否初始化服务器配置成功
        /// </summary>
        public bool InitServer()
        {

            ErrorCode err;
            try
            {
                // InitCacheDataPath comes first because it needs UserId and creates sqlHelper and
                // the file paths that the later steps read.
                InitCacheDataPath();
                LogHelper.WriteLinInfo("初始化文件路径");
                // The server steps run in this order. Only an exception stops the sequence, and it
                // sends control to the catch, which returns false; the error codes these calls
                // return do not stop it.
                err = ClientManager.UpdateServerTypeList();
                LogHelper.WriteLinInfo("更新服务类型列表");
                // DeDataServerType at the end looks up saved ids in the list this call fills.
                ClientManager.UpdateDataServerList();
                LogHelper.WriteLinInfo("更新数据服务器列表");
                ClientManager.RootDirectory.UpdateFileList();
                LogHelper.WriteLinInfo("更新根目录文件");
                ClientManager.RootDirectory.UpdateFolderList();
                LogHelper.WriteLinInfo("更新根目录文件夹");
                // Replaces the static CurrentUser with the server's copy for UserId.
                ClientManager.GetUserInfo(UserId, out CurrentUser);
                LogHelper.WriteLinInfo("获取用户信息");
                UploadQueue = new ObservableCollection<object>();
                DownloadQueue = new ObservableCollection<object>();
                // The avatar is fetched and turned into a BitmapSource on the UI dispatcher, so
                // the image belongs to the UI thread that uses SelfHead.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CustomViewModel.SelfHead = Server.GetHeadPortrait();
                    LogHelper.WriteLinInfo("获取用户头像");
                }), null);

                // When either deserialization yields null, the checks below substitute an empty
                // collection, so both properties are non-null after a successful InitServer.
                TransferFinishList = SerialTool.DeSerialByBinary<ObservableCollection<TaskFinish>>(finishPath);
                DiskOperateHistory = SerialTool.DeSerialByBinary<ObservableCollection<DiskOperate>>(userDiskOperateHistory);

                if (TransferFinishList == null)
                {
                    TransferFinishList = new ObservableCollection<TaskFinish>();
                }
                if (DiskOperateHistory == null)
                {
                    DiskOperateHistory = new ObservableCollection<DiskOperate>();
                }

                DeDataServerType();

                return true;
            }
            catch (Exception ep)
            {
                LogHelper.WriteLinInfo(ep.Message);
                // Only a SocketException with a non-success code marks the network as down. Any
                // other exception is just logged and the method returns false.
                SocketException se = ep as SocketException;

                if (se != null)
                {
                    if (se.SocketErrorCode != SocketError.Success)
                    {
                        CustomViewModel.NetworkState = false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 获取用户头像
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public void DownloadUserHeader(long id, PreviewType type)
        {
            // Saves the server's avatar for id as <id>.jpg in the folder for the requested size,
            // replacing any earlier file through FileMode.Create. For example, id 42 with
            // PreviewSmallSize writes userHeadSmallImagePath + "42.jpg". A size not listed leaves
            // path empty, so opening the stream throws and the catch logs it. Null or empty bytes
            // write nothing, and the returned error code is not used.
            try
            {
                string path = "";
                switch (type)
                {
                    case PreviewType.PreviewBigSize:
                        path = userHeadBigImagePath + id + ".jpg";
                        break;
                    case PreviewType.PreviewMiddleSize:
                        path = userHeadMiddleImagePath + id + ".jpg";
                        break;
                    case PreviewType.PreviewOriginalSize:
                        path = userHeadOriginalImagePath + id + ".jpg";
                        break;
                    case PreviewType.PreviewSmallSize:
                        path = userHeadSmallImagePath + id + ".jpg";
                        break;
                    default:
                        break;
                }
                byte[] headBytes;
                ErrorCode headPortraitError = ClientManager.GetHeadPortrait(id, type, out headBytes);
                if (headBytes != null && headBytes.Length != 0)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(headBytes, 0, headBytes.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取头像异常：\t" + id + ex.Message);
            }

        }

        /// <summary>
        /// 获取群头像
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns>是否获取成功</returns>
        public bool DownloadGrouprHeader(long id, PreviewType type)
        {
            // Works like DownloadUserHeader but for groups. The _group suffix keeps a group's file
            // apart from a user's with the same id in the shared folders, e.g. 42_group.jpg beside
            // 42.jpg. Returns true only when non-empty bytes were written; empty data or any
            // exception returns false.
            try
            {
                string path = "";
                switch (type)
                {
                    case PreviewType.PreviewBigSize:
                        path = userHeadBigImagePath + id + "_group.jpg";
                        break;
                    case PreviewType.PreviewMiddleSize:
                        path = userHeadMiddleImagePath + id + "_group.jpg";
                        break;
                    case PreviewType.PreviewOriginalSize:
                        path = userHeadOriginalImagePath + id + "_group.jpg";
                        break;
                    case PreviewType.PreviewSmallSize:
                        path = userHeadSmallImagePath + id + "_group.jpg";
                        break;
                    default:
                        break;
                }
                byte[] headBytes;
                ErrorCode headPortraitError = ClientManager.GetGroupPicture(id, type, out headBytes);
                if (headBytes != null && headBytes.Length != 0)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(headBytes, 0, headBytes.Length);
                        fs.Flush();
                        fs.Close();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("获取头像异常：\t" + id);
                return false;
            }

        }
        /// <summary>
        /// 获取用户头像
        /// </summary>
        /// <returns></returns>
        public BitmapSource GetHeadPortrait()
        {
            // Fetches the current user's original-size avatar. Any error code other than
            // Successed, or null or empty data, falls back to a new BitmapImage of the same
            // bundled resource as DefaultHeadImage.
            byte[] bytes;
            ErrorCode error = ClientManager.GetHeadPortrait(PreviewType.PreviewOriginalSize, out bytes);
            if (error == ErrorCode.Successed && bytes != null && bytes.Length != 0)
            {
                return ImageHelper.BytesToBitmapImage(bytes);
            }
            else
            {
                return new BitmapImage(new Uri("pack://application:,,,/GarbeVo.Cloud.Resources;component/Images/header.png", UriKind.Absolute));
            }
        }

        /// <summary>
        /// Backs DiskClientServerInfo. Unlike the queue and history fields, it starts as an empty
        /// collection, so it is never null before InitServer.
        /// </summary>
        private ObservableCollection<ClientServerInfo> diskClientServerInfo = new ObservableCollection<ClientServerInfo>();
    }
}
