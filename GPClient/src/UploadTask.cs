/*
 * Upload task that holds the target folder and the ClientFileInfo set by the upload worker after
 * the server file record is created. Each Progress change is copied into that FileInfo's Progress.
 */
using System;
using System.ComponentModel;
using GPClient.Entity;

namespace GPClient {
	///<summary>
	/// 表示一个文件上传任务
	///</summary>
	public class UploadTask : FileTransferTask {

		/// <summary>
		/// 获取文件存放的文件夹位置
		/// </summary>
		public ClientFolderInfo Folder { get; private set; }

		/// <summary>
		/// 获取上传完毕后生成的文件对象
		/// </summary>
		public ClientFileInfo FileInfo { get; internal set; }

		internal UploadTask(string file, ClientFolderInfo folder, object state)
			: base(file, state) {

			this.Folder = folder;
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
