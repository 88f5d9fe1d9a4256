/*
 * Defines two group-file transfer tasks, both built on FileTransferTask with a path and caller
 * state. The upload task takes the local file and group id, and FileInfo is assigned internally
 * later. The download task fixes the remote group file at construction and hands the given path to
 * the base, where the upload passes its local file.
 */
using System.Net.Sockets;
using System.IO;
using GPCommon;
using GPProtocol;
using System.Windows.Forms;
using GPClientCommon;
using GPClient.Entity;

namespace GPClient
{
    /// <summary>
    /// 群文件上传任务
    /// </summary>
    public class GroupUploadTask : FileTransferTask
    {
        /// <summary>
        /// 文件信息
        /// </summary>
        public ClientGroupFileInfo FileInfo { get; internal set; }

        /// <summary>
        /// 群id
        /// </summary>
        public long GroupID { get; internal set; }

        internal GroupUploadTask(string file, long groupID, object state)
            : base(file, state)
        {
            this.GroupID = groupID;
        }
    }
    /// <summary>
    /// 群文件下载任务
    /// </summary>
    public class GroupDownloadTask : FileTransferTask
    {
        /// <summary>
        /// 文件信息
        /// </summary>
        public ClientGroupFileInfo FileInfo { get; private set; }
        internal GroupDownloadTask(ClientGroupFileInfo file, string path, object state)
            : base(path, state)
        {
            FileInfo = file;
        }
    }
}
