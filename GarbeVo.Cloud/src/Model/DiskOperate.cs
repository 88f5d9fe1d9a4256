/*
 * Defines the kinds of cloud disk operation and a serializable record of one operation, holding
 * the item's name, ID, whether it is a file, a description, a time and the kind.
 */
using System;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 网盘操作类型
    /// </summary>
    public enum OperateType
    {
        CreateFolder,
        Delete,
        Download,
        ReName,
        Upload
    }

    /// <summary>
    /// 网盘操作历史记录
    /// </summary>
    [Serializable]
    public class DiskOperate
    {
        public string Name { get; set; }

        public bool IsFile { get; set; }

        /// <summary>
        /// 文件或文件夹ID
        /// </summary>
        public long Id { get; set; }

        public string Desc { get; set; }

        public DateTime OperateDateTime { get; set; }

        public OperateType OperateType { get; set; }
    }
}
