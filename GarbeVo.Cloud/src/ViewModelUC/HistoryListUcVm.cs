/*
 * Exposes the shared operation history held by ServerHelper.Server, so entries that MainViewUcVM
 * inserts at index 0 appear first here.
 */
using System.Collections.ObjectModel;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// 网盘操作历史，最新的在前
    /// </summary>
    public class HistoryListUcVm : CustomViewModel
    {
        public ObservableCollection<DiskOperate> DiskOperateHistory
        {
            get { return ServerHelper.Server.DiskOperateHistory; }
        }
    }
}
