using GPClient.Entity;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 一个待下载的网盘文件
    /// </summary>
    public class DownLoadFileInfo
    {
        public ClientFileInfo FileInfo { get; set; }

        /// <summary>
        /// 本地存放路径
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 下载时所在的网盘文件夹路径
        /// </summary>
        public string ServerPath { get; set; }
    }
}
