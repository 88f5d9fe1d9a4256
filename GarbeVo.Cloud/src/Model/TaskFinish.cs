using System;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 传输完成记录
    /// </summary>
    [Serializable]
    public class TaskFinish
    {
        /// <summary>
        /// "UP" 或 "DOWN"
        /// </summary>
        public string UpOrDown { get; set; }

        public DateTime FinishTime { get; set; }

        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string FilePath { get; set; }

        public long FileId { get; set; }
    }
}
