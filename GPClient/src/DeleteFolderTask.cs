/*
 * Describes a task that deletes a remote folder. The folder is fixed when the task is constructed.
 * CurrentFile is updated internally while the deletion runs and raises a PropertyChanged
 * notification for listeners.
 */
using System.Net.Sockets;
using GPCommon;
using GPProtocol;
using System.Windows.Forms;
using GPClientCommon;
using System.ComponentModel;
using GPClient.Entity;

namespace GPClient
{
    /// <summary>
    /// 删除文件夹任务
    /// </summary>
    public class DeleteFolderTask : FileTask
    {
        /// <summary>
        /// 要删除的文件夹
        /// </summary>
        public ClientFolderInfo Folder { get; private set; }

        private ClientFileInfo m_CurrentFile = null;
        /// <summary>
        /// 正在删除的文件
        /// </summary>
        public ClientFileInfo CurrentFile
        {
            get
            {
                return m_CurrentFile;
            }
            internal set
            {
                // The notification is raised only when the reference actually changes, so
                // assigning the same file twice raises nothing.
                if (m_CurrentFile != value)
                {
                    m_CurrentFile = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentFile"));
                }
            }
        }

        public DeleteFolderTask(ClientFolderInfo folder, object state)
            : base(state)
        {
            Folder = folder;
        }
    }
}
