/*
 * Serializable record of one data server in a saved multi-cloud selection, holding its ID, its
 * name and whether it is public.
 */
using System;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 保存的多云选择中的一个数据服务器
    /// </summary>
    [Serializable]
    public class DataServerType
    {
        /// <summary>
        /// 数据服务器ID
        /// </summary>
        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsPublic { get; set; }
    }
}
