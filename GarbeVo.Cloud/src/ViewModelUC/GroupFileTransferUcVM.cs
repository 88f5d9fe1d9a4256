/*
 * Keeps two collections for a group file transfer control, one for upload items and one for
 * download items, for views to bind to. Both start empty in the constructor. Elements are typed as
 * object so different item view-model types can share one list. Adding or removing items notifies
 * through ObservableCollection itself, while swapping a whole collection goes through a setter
 * that raises a property change.
 */
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace GarbeVo.Cloud.ViewModelUC {
    /// <summary>
    /// 群文件传输用户控件ViewModel
    /// </summary>
    public class GroupFileTransferUcVM : CustomViewModel {
        /// <summary>
        /// 上传文件片集合(对象类型：PartitionFileVM,GroupPartitionFileVM)（均为终端文件片）
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<object> groupUpLoades;

        /// <summary>
        /// 下载文件集合(对象类型：FileDownLoadItemVM,GroupFileDownLoadItemVM)（群终端文件下载：GroupFileDownLoadItemVM）
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<object> groupDownLoades;

        /// <summary>
        /// 初始化 GroupFileTransferUcVM 类的实例。
        /// </summary>
        public GroupFileTransferUcVM() {
            // Assigning through the properties rather than the fields raises change notifications
            // and leaves neither collection null for bindings.
            this.GroupUpLoades = new System.Collections.ObjectModel.ObservableCollection<object>();
            this.GroupDownLoades = new System.Collections.ObjectModel.ObservableCollection<object>();
        }

        /// <summary>
        /// 上传文件片集合(对象类型：PartitionFileVM,GroupPartitionFileVM)（均为终端文件片）
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> GroupUpLoades {
            get {
                return this.groupUpLoades;
            }
            set {
                this.groupUpLoades = value;
                // The string must match the property name exactly, or bound views will not refresh
                // when the collection is replaced.
                this.RaisePropertyChanged("GroupUpLoades");
            }
        }

        /// <summary>
        /// 下载文件集合(对象类型：FileDownLoadItemVM,GroupFileDownLoadItemVM)（群终端文件下载：GroupFileDownLoadItemVM）
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> GroupDownLoades {
            get {
                return this.groupDownLoades;
            }
            set {
                // The value is stored as given with no equality check, so assigning the same
                // instance still raises a notification.
                this.groupDownLoades = value;
                this.RaisePropertyChanged("GroupDownLoades");
            }
        }
    }
}
