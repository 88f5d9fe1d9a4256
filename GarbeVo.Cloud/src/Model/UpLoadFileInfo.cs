/*
 * Holds one pending upload: the local file, the target cloud folder and a start path. All three
 * are set once in the constructor and exposed through getters only.
 */
using GPClient.Entity;
using System.IO;

namespace GarbeVo.Cloud.Model
{
    public class UpLoadFileInfo
    {
        private FileInfo localFile;
        public FileInfo LocalFile
        {
            get
            {
                return localFile;
            }
        }

        private string startPath;
        public string StartPath
        {
            get
            {
                return startPath;
            }
        }

        private ClientFolderInfo folder;

        public ClientFolderInfo Folder
        {
            get
            {
                return folder;
            }
        }

        /// <summary>
        /// Arguments are stored exactly as given, with no null or existence checks.
        /// </summary>
        public UpLoadFileInfo(FileInfo localFile, ClientFolderInfo folder, string startPath)
        {
            this.localFile = localFile;
            this.folder = folder;
            this.startPath = startPath;
        }
    }
}
