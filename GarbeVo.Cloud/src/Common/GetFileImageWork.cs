/*
 * Loads a file's preview image into a WPF Image control. It looks first in an in-memory cache
 * shared by all instances and keyed by file ID, then in the local preview store, then on the
 * server. Preview bytes are decrypted with a version number and decoded on the control's
 * dispatcher thread. The DataContext captured at construction is checked again before assigning,
 * so a control rebound to another item gets no stale image. Previews from the server that decrypt
 * are written to the local store still encrypted.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;

using GarbeVo.Cloud.Common;
namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 获取文件预览图片
    /// </summary>
    public class GetFileImageWork:IWork
    {
        /// <summary>
        /// When false, the shared in-memory cache is neither read nor written.
        /// </summary>
        public bool _Cache = true;
        public bool Cache
        {
            get { return _Cache; }
            set { _Cache = value; }
        }
        /// <summary>
        /// Static, so every instance reads and fills the same entries; they are added in
        /// SetSource(byte[]).
        /// </summary>
        static Cache<long, BitmapImage> CacheData = new Cache<long, BitmapImage>();
        /// <summary>
        /// 图片控件
        /// </summary>
        public Image Control { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public long FileId { get; set; }

        public object DataContext { get; set; }
        public GetFileImageWork( Image control,long fileId)
        {
            Control = control;
            // Snapshot of the binding at creation, compared with the control's current DataContext
            // before any Source is set.
            DataContext = control.DataContext;
            FileId = fileId;
        }

        /// <summary>
        /// 设置预览图
        /// </summary>
        /// <param name="img"></param>
        void SetSource(BitmapImage img)
        {
            if (img != null)
            {
                Control.Dispatcher.Invoke(new Action(() =>
                {
                    if (DataContext == Control.DataContext)
                    {
                        Control.Source = img;
                    }
                    else
                    {
                        Debugger.Log(1, "", "绑定改变\r\n");
                    }
                }));
            }
        }
        /// <summary>
        /// 设置预览图
        /// </summary>
        /// <param name="data"></param>
        void SetSource(byte[] data)
        {
            Control.Dispatcher.Invoke(new Action(() =>
            {
                if (DataContext == Control.DataContext)
                {
                    // Decoding runs inside the dispatcher call, so the BitmapImage is created on
                    // the control's own thread.
                    BitmapImage img = ImageHelper.BytesToBitmapImage(data);
                    if (_Cache)
                    {
                        CacheData[FileId] = img;
                    }
                    if (img != null)
                    {
                        Control.Source = img;
                    }
                }
                else
                {
                    Debugger.Log(1, "", "绑定改变\r\n");
                }
            }));
        }

        /// <summary>
        /// 设置预览图
        /// </summary>
        public void DoWork()
        {
            //1 检查本地预览图数据库
            //  没有的情况
            //  1 请求服务器
            if (_Cache)
            {
                BitmapImage img;
                if (CacheData.TryGetValue(FileId, out img))
                {
                    SetSource(img);
                    return;
                }
            }
            ushort version = 0;
            byte[] data = null;
            int localVersion;
            byte[] localData;
            // The || short-circuits, so when the local store answers, the server is not called and
            // version stays 0. A nonzero version therefore marks data that came from the server.
            if (ServerHelper.sqlHelper.GetFilePreview(FileId,out localVersion,out localData) || ServerHelper.ClientManager.GetFilePreview(FileId,"WP",out version,out localData) == GPProtocol.ErrorCode.SUCCESS)
            {
                if (version != 0)
                {
                    localVersion = version;
                }
                // A version of -1 skips decryption, so data stays null and nothing is shown or
                // stored.
                if (localVersion != -1)
                {
                    // A decryption failure is swallowed and leaves data null.
                    try
                    {
                        data = ServerHelper.ClientManager.DecryptAesData(localData, localVersion);
                    }
                    catch
                    {
                    }
                }
                    if (data != null)
                    {
                        SetSource(data);
                }
                // Only previews fetched from the server that decrypt are stored locally, still
                // encrypted, together with the version needed to decrypt them. One that fails is
                // not stored, so a later lookup asks the server again.
                if (version != 0 && data != null)
                {
                    ServerHelper.sqlHelper.InsertFilePreviewImg(0, ServerHelper.ClientManager.UserID, FileId, localVersion, localData);
                }
            }
        }
    }
}
