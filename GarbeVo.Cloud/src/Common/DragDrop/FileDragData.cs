/*
 * Serves a list of file and folder paths as a drag-and-drop data object that can produce those
 * paths lazily. The only format it lists is FileDrop. If a caller first queries presence of
 * "AsyncFlag" and then of FileDrop, the next FileDrop data request with no paths raises
 * BeginGetData. That request then blocks until FileDownloadCompleted is set to true.
 */
using System;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace GarbeVo.Cloud.Common.DragDrop
{
	class FileDragData : IDataObject, IDisposable
	{
		private bool m_FileDownloadCompleted;
		private string[] m_Files;
		private string[] m_Folders;
		/// <summary>
		/// Holds Files followed by Folders and is rebuilt by either setter.
		/// </summary>
		private string[] m_Paths;
		private bool m_StartGetData;
		AutoResetEvent m_Wait;

		public event Action<FileDragData> BeginGetData;

		public string[] Files
		{
			get
			{
				return m_Files ?? new string[0];
			}
			set
			{
				m_Files = value ?? new string[0];
				// For example, two files and one folder give a three-element array, with the
				// folder at index 2.
				m_Paths = new string[Files.Length + Folders.Length];
				Files.CopyTo(m_Paths, 0);
				Folders.CopyTo(m_Paths, Files.Length);
			}
		}

		public string[] Folders
		{
			get
			{
				return m_Folders ?? new string[0];
			}
			set
			{
				m_Folders = value ?? new string[0];
				m_Paths = new string[Files.Length + Folders.Length];
				Files.CopyTo(m_Paths, 0);
				Folders.CopyTo(m_Paths, Files.Length);
			}
		}

		public string[] Paths
		{
			get
			{
				return m_Paths ?? new string[0];
			}
		}

		public bool FileDownloadCompleted
		{
			get
			{
				return m_FileDownloadCompleted;
			}
			set
			{
				m_FileDownloadCompleted = value;
				// Setting true releases one waiting GetData call, because an AutoResetEvent resets
				// after waking a single waiter.
				if(value)
					m_Wait.Set();
			}
		}

		public FileDragData()
		{
			m_Wait = new AutoResetEvent(false);
		}

		public object GetData(Type format)
		{
			return "";
		}

		public object GetData(string format)
		{
			return GetData(format, true);
		}

		/// <summary>
		/// Set only by a presence query for "AsyncFlag". Only after that does a FileDrop presence
		/// query arm the deferred fetch.
		/// </summary>
		bool m_GetAsyncFlag = false;
		public object GetData(string format, bool autoConvert)
		{
			System.Diagnostics.Debugger.Log(1,"", "GetData format=" + format + "\r\n");
			if(format == DataFormats.FileDrop)
			{
				// The handler has to fill Files or Folders and then set FileDownloadCompleted,
				// because WaitOne blocks this thread until that happens.
				if(Paths.Length == 0 && m_StartGetData)
				{
					if(BeginGetData != null)
						BeginGetData(this);
					m_Wait.WaitOne();
				}
				if(Paths.Length != 0)
				{
					return Paths;
				}
			}
			// Any other format, and FileDrop while the paths are still empty, yields an empty
			// string.
			if(format == "AsyncFlag")
				return true;
			else
				return "";
		}

		public bool GetDataPresent(Type format)
		{
			return false;
		}

		public bool GetDataPresent(string format)
		{
			return GetDataPresent(format, true);
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			System.Diagnostics.Debugger.Log(1, "", "GetDataPresent format=" + format + "\r\n");
			if(format == "AsyncFlag")
			{
				m_GetAsyncFlag = true;
				return true;
			}
			else if(format == DataFormats.FileDrop)
			{
				if(m_GetAsyncFlag)
					m_StartGetData = true;
				// FileDrop is reported present even before any paths exist.
				return true;
			}
			else
				return false;
		}

		public string[] GetFormats()
		{
			return GetFormats(true);
		}

		public string[] GetFormats(bool autoConvert)
		{
			System.Diagnostics.Debugger.Log(1, "", "GetFormats\r\n");
			// "AsyncFlag" is answered when queried but is not listed here.
			return new[] { DataFormats.FileDrop };
		}

		public void SetData(Object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(Type format, Object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(string format, Object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(string format, Object data, bool autoConvert)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			m_Wait.Dispose();
		}
	}
}
