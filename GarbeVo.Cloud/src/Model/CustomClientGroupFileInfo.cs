/*
 * Extends a group file entry with a settable flag telling whether the current user may delete it.
 */
using GPClient.Entity;

namespace GarbeVo.Cloud.Model
{
    /// <summary>
    /// 群文件，附带当前用户能否删除
    /// </summary>
    public class CustomClientGroupFileInfo : ClientGroupFileInfo
    {
        public bool CanDelete { get; set; }
    }
}
