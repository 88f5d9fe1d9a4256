/*
 * Base for upload and download tasks. It holds the local path and byte counts, and runs a timer
 * that turns the growth of TransferLength into Speed and raises change notifications. Worker
 * threads write TransferLength without notification, and the timer publishes it on each tick,
 * every second by default or at the interval set by SetUpdateInterval.
 */
using System;
using System.ComponentModel;
using System.Threading;
using GPClient.Entity;

namespace GPClient {
	/// <summary>
	/// 表示一个文件传输任务
	/// </summary>
	public abstract class FileTransferTask : FileTask {

		long m_FileLength = 0;

		Timer m_Timer = null; //速度计时器

		/// <summary>
		/// 获取文件路径的文件全名(包括路径)
		/// </summary>
		public string FilePath { get; private set; }

		/// <summary>
		/// 获取或设置文件长度
		/// </summary>
		public long FileLength {
			get {
				return m_FileLength;
			}
			internal set {
				if (m_FileLength != value) {
					m_FileLength = value;
					OnPropertyChanged(new PropertyChangedEventArgs("FileLength"));
				}
			}
		}

		/// <summary>
		/// 传输总数
		/// </summary>
		public long TransferLength { get; internal set; }

		/// <summary>
		/// 获取或设置当前传输速度
		/// </summary>
		public long Speed { get; internal set; }

		public FileTransferTask(string path, object state)
			: base(state) {
			FilePath = path;
			long lastCount = 0;
			// The timer fires immediately and then every 1000 ms. lastCount lives in the closure,
			// so Speed is bytes per tick: 3 MiB transferred since the previous tick gives Speed
			// 3,145,728.
			m_Timer = new Timer((args) => {
				switch (TaskState) {
					case TaskState.None:
					case TaskState.Running:
					case TaskState.Completed:
						Speed = TransferLength - lastCount;
						OnPropertyChanged(new PropertyChangedEventArgs("Speed"));
						if (TransferLength > lastCount) {
							lastCount = TransferLength;
							OnPropertyChanged(new PropertyChangedEventArgs("TransferLength"));
							// Once the transferred total reaches FileLength, the timer stops
							// itself.
							if (TransferLength == this.FileLength) m_Timer.Dispose();
						}
						break;
					default:
						// Any state not listed above stops the timer on its next tick.
						m_Timer.Dispose();
						break;
				}

			}, null, 0, 1000);
		}

		///<summary>
		/// 设置属性更新的时间间隔，以毫秒为单位
		/// <param name="milliseconds">以毫秒为单位的属性更新时间间隔</param>
		///</summary>
		public void SetUpdateInterval(int milliseconds) {
			// The new interval also changes what Speed measures, because Speed is bytes per tick.
			m_Timer.Change(milliseconds, milliseconds);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				m_Timer.Dispose();
				//清除完成事件的绑定
				Dispose();
				GC.SuppressFinalize(this);
			}
		}
	}
}
