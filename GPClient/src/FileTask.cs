using System;
using System.Threading;
using System.ComponentModel;

namespace GPClient
{
    using GPProtocol;

    /// <summary>
    /// State: could be used by object matching a FileTask with a resullt
    /// </summary>
    public abstract class FileTask : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// State given by the task creator
        /// </summary>
        public object State { get; protected set; }
        private TaskState m_TaskState;

        internal FileTask(object state)
        {
            State = state;
            // Manual reset and initially unsignaled, so Wait blocks until Set. Once set, it
            // releases every current and later waiter until Reset is called.
            m_Reset = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        /// <summary>
        /// Latest progress
        /// </summary>
        public int Progress { get { return m_Progress; } internal set { if (m_Progress != value) { m_Progress = value; OnPropertyChanged(new PropertyChangedEventArgs("Progress")); } } }
        /// <summary>
        /// The Progress and TaskState setters raise PropertyChanged only when the value actually
        /// changes, so assigning the same value twice gives one event.
        /// </summary>
        private int m_Progress = 0;


        /// <summary>
        /// Current status
        /// </summary>
        public TaskState TaskState { get { return m_TaskState; } internal set { if (m_TaskState != value) { m_TaskState = value; OnPropertyChanged(new PropertyChangedEventArgs("TaskState")); } } }
        /// <summary>
        /// An exception raised during execution
        /// </summary>
        public Exception Exception { get; internal set; }
        /// <summary>
        /// Request ErrorCode
        /// </summary>
        public ErrorCode ErrorCode { get; internal set; }
        /// <summary>
        /// Cancel the task
        /// </summary>
        public void Cancel() { TaskState = TaskState.Canceled; }

        /// <summary>
        /// Cancel only changes TaskState and never signals this handle, so a caller in Wait keeps
        /// blocking until Set is called.
        /// </summary>
        EventWaitHandle m_Reset;
        /// <summary>
        /// Wait for Reset
        /// </summary>
        public bool Wait(int millisecondsTimeout) { return m_Reset.WaitOne(millisecondsTimeout); }
        /// <summary>
        /// Wait for Reset
        /// </summary>
        public bool Wait() { return m_Reset.WaitOne(); }
        /// <summary>
        /// Set Reset
        /// </summary>
        internal bool Set() { return m_Reset.Set(); }
        /// <summary>
        /// Reset the Reset
        /// </summary>
        internal bool Reset() { return m_Reset.Reset(); }

        #region IDisposable Members
        public void Dispose()
        {
            // After this, Wait throws ObjectDisposedException because the wait handle is closed.
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Reset.Dispose();
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously, inside the setter, on whichever thread assigned the
        /// property.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion
    }
}
