/*
 * Download task that keeps its ClientFileInfo's Progress equal to the task's own Progress, copying
 * the value on every Progress change notification.
 */
using System;
using System.ComponentModel;
using GPClient.Entity;

namespace GPClient {
	///<summary>
	/// 表示一个文件下载任务
	///</summary>
	public class DownloadTask : FileTransferTask {

		/// <summary>
		/// 获取下载的文件信息
		/// </summary>
		public ClientFileInfo FileInfo { get; private set; }

		internal DownloadTask(ClientFileInfo file, string path, object state)
			: base(path, state) {

			this.FileInfo = file;
			this.State = state;
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (e.PropertyName == "Progress") {
				FileInfo.Progress = Progress;
			}
		}
	}
}
