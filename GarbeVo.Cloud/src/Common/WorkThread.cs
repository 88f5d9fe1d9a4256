/*
 * Runs keyed jobs on a bounded set of thread-pool workers and exposes the pending jobs as a locked
 * dictionary. Adding a new key stores the job in a sorted dictionary and calls DoWork, which
 * starts another worker, or, once MaxThread workers exist, signals the event to wake an idle one.
 * Each worker removes the job with the smallest key, runs it outside the lock, and blocks on the
 * event when the queue is empty. Dispose empties the queue and wakes one idle worker so the idle
 * ones exit in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarbeVo.Cloud.Common
{
    public class WorkThread<TKey, TWork> : IDictionary<TKey, TWork>, IDisposable where TWork : IWork
    {
        /// <summary>
        /// Pending jobs by key; being sorted, the smallest key is always taken next.
        /// </summary>
        SortedDictionary<TKey, TWork> WorkDict;
        public int MaxThread { get; protected set; }
        /// <summary>
        /// Workers started and not yet exited, counting idle ones blocked on Reset as well as busy
        /// ones.
        /// </summary>
        public int CurrentThread { get; protected set; }
        /// <summary>
        /// Wakes one idle worker when a job arrives and no new worker may be started.
        /// </summary>
        AutoResetEvent Reset;
        /// <summary>
        /// Guards WorkDict and CurrentThread for callers and workers alike.
        /// </summary>
        object SyncObject;
        public ICollection<TKey> Keys
        {
            get
            {
                lock (SyncObject)
                {
                    if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                    // The keys are taken from a copy made under the lock, like GetEnumerator, so
                    // workers removing jobs later do not change them.
                    return new SortedDictionary<TKey, TWork>(WorkDict).Keys;
                }
            }
        }
        public ICollection<TWork> Values
        {
            get
            {
                lock (SyncObject)
                {
                    if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                    // Copied like Keys, so the returned jobs stay fixed while workers drain the
                    // queue.
                    return new SortedDictionary<TKey, TWork>(WorkDict).Values;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (SyncObject)
                {
                    if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                    // Worker loops poll this, so its throw after Dispose is what stops them.
                    return WorkDict.Count;
                }

            }
        }
        bool ICollection<KeyValuePair<TKey, TWork>>.IsReadOnly
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return ((ICollection<KeyValuePair<TKey, TWork>>)WorkDict).IsReadOnly;
            }
        }
        public TWork this[TKey key]
        {
            get
            {
                lock (SyncObject)
                {
                    if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                    return WorkDict[key];
                }
            }
            set
            {
                lock (SyncObject)
                {
                    if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                    // Only a new key starts or wakes a worker; replacing the job under an existing
                    // key reuses the earlier trigger.
                    bool IsNew = !WorkDict.ContainsKey(key);
                    WorkDict[key] = value;
                    // DoWork locks SyncObject again, which works because Monitor locks are
                    // reentrant on the same thread.
                    if (IsNew) DoWork();
                }
            }
        }


        /// <summary>
        /// Defaults to five concurrent workers.
        /// </summary>
        public WorkThread() : this(5) { }
        private bool IsDisposed = false;
        public WorkThread(int maxThread)
        {
            MaxThread = maxThread;
            SyncObject = new object();
            WorkDict = new SortedDictionary<TKey, TWork>();
            Reset = new AutoResetEvent(false);
        }
        void DoWork()
        {
            lock (SyncObject)
            {
                // With maxThread 2, the first two new keys start workers (CurrentThread 1, then
                // 2); a third finds 2 == 2 and only sets the event. An AutoResetEvent holds one
                // signal, so several Sets before any wait count as one, but a woken worker drains
                // the whole queue, and busy workers recheck it after each job.
                if (CurrentThread == MaxThread)
                {
                    Reset.Set();
                    return;
                }
                CurrentThread++;
                // Each worker drains the queue and then blocks on the event. It keeps its pool
                // thread until it is woken; after Dispose the throw from Count ends the loop.
                ThreadPool.QueueUserWorkItem(new WaitCallback(args =>
                {
                    try
                    {

                        while (true)
                        {
                            // Count is only a hint: another worker may take the last job before
                            // this one locks, so the removal below checks again and work can stay
                            // null.
                            while (Count > 0)
                            {

                                IWork work = null;
                                lock (SyncObject)
                                {
                                    if (WorkDict.Count > 0)
                                    {
                                        // First on a SortedDictionary yields the smallest key, so
                                        // jobs are taken in ascending key order.
                                        var first = WorkDict.First();
                                        work = first.Value;
                                        WorkDict.Remove(first.Key);
                                    }
                                }
                                // The job runs outside the lock so callers and other workers are
                                // not held up while it executes.
                                try
                                {
                                    if (work != null)
                                    {
                                        work.DoWork();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing job is written to an attached debugger and the
                                    // worker goes on to the next job.
                                    System.Diagnostics.Debugger.Log(1, "", ex.ToString() + "\r\n");
                                }
                            }
                            Reset.WaitOne();
                        }
                    }
                    catch
                    {
                        // Only Dispose gets here. The signal is passed on, so the next idle worker
                        // wakes and exits as well.
                        Reset.Set();
                    }
                    finally
                    {
                        lock (SyncObject)
                        {
                            // The decrement uses the lock DoWork checks, so a later add can start
                            // a replacement worker.
                            CurrentThread--;
                        }
                    }
                }));

            }
        }
        #region IDictionary<string,IWork> 成员

        public bool ContainsKey(TKey key)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return WorkDict.ContainsKey(key);
            }
        }

        /// <summary>
        /// Unlike the usual dictionary Add, a duplicate key replaces the pending job instead of
        /// throwing.
        /// </summary>
        public void Add(TKey key, TWork value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Removing a key before a worker takes it cancels that job; a job already taken keeps
        /// running.
        /// </summary>
        public bool Remove(TKey key)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return WorkDict.Remove(key);
            }
        }

        public bool TryGetValue(TKey key, out TWork value)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return WorkDict.TryGetValue(key, out value);
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,W>> 成员

        /// <summary>
        /// Here a duplicate key throws from SortedDictionary before DoWork is reached.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TWork>>.Add(KeyValuePair<TKey, TWork> item)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                ((ICollection<KeyValuePair<TKey, TWork>>)WorkDict).Add(item);
                DoWork();
            }
        }

        /// <summary>
        /// Drops every pending job; workers find the queue empty and go back to waiting.
        /// </summary>
        public void Clear()
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                WorkDict.Clear();
            }
        }

        bool ICollection<KeyValuePair<TKey, TWork>>.Contains(KeyValuePair<TKey, TWork> item)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return ((ICollection<KeyValuePair<TKey, TWork>>)WorkDict).Contains(item);
            }
        }

        void ICollection<KeyValuePair<TKey, TWork>>.CopyTo(KeyValuePair<TKey, TWork>[] array, int arrayIndex)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                ((ICollection<KeyValuePair<TKey, TWork>>)WorkDict).CopyTo(array, arrayIndex);
            }
        }

        bool ICollection<KeyValuePair<TKey, TWork>>.Remove(KeyValuePair<TKey, TWork> item)
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                return ((ICollection<KeyValuePair<TKey, TWork>>)WorkDict).Remove(item);
            }
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,W>> 成员

        public IEnumerator<KeyValuePair<TKey, TWork>> GetEnumerator()
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                // A copy is enumerated so workers removing jobs cannot invalidate the enumerator.
                return new SortedDictionary<TKey, TWork>(WorkDict).GetEnumerator();
            }
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (SyncObject)
            {
                if (IsDisposed) throw new ObjectDisposedException(this.ToString());
                // Same copy as the generic enumerator, for non-generic callers.
                return new SortedDictionary<TKey, TWork>(WorkDict).GetEnumerator();
            }
        }

        #endregion
        public void Dispose()
        {
            lock (SyncObject)
            {
                // Disposing the event would not wake a worker blocked in WaitOne, so one idle
                // worker is woken instead; it finds the object disposed, exits and wakes the next.
                // Jobs already running are not waited for.
                Reset.Set();
                // Pending jobs are dropped so a woken worker finds nothing to run before Count
                // throws.
                WorkDict.Clear();
                // From here every locked member throws ObjectDisposedException.
                IsDisposed = true;
            }
        }
    }
}
