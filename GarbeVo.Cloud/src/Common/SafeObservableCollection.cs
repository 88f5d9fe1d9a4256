/*
 * A Collection<T> that, after each insert, remove, replace, move or clear, raises PropertyChanged
 * for "Count" and "Item[]" where relevant and a CollectionChanged event that carries the
 * collection itself. Every mutation runs under one private lock object, which is also exposed as
 * ICollection.SyncRoot. Add and Remove are hidden with new so the index lookup happens inside the
 * same lock. The base class then routes these calls through the overridden InsertItem and
 * RemoveItem, which take the lock again. Event handlers run on the mutating thread while the lock
 * is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
namespace GarbeVo.Cloud.Common
{
    //类线程安全的ObservableCollection
    [Serializable]
    public class SafeObservableCollection<T> : Collection<T>, System.Collections.ICollection, INotifyPropertyChanged
    {
        /// <summary>
        /// 添加或者移除子元素时触发
        /// </summary>
        public event Action<object> CollectionChanged;
        /// <summary>
        /// Kept protected and exposed to binding code only through the explicit
        /// INotifyPropertyChanged implementation further down.
        /// </summary>
        protected event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 构造函数
        /// </summary>
        public SafeObservableCollection()
            : base()
        {
            m_SyncRoot = new object();
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return true; }
        }
        #region 属性设定

        object m_SyncRoot;
        object System.Collections.ICollection.SyncRoot
        {
            get { return m_SyncRoot; }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SafeObservableCollection(IEnumerable<T> collection) : this()
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            CopyFrom(collection);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public SafeObservableCollection(List<T> list)
            : this()
        {
            // Unlike the IEnumerable constructor, a null list is not rejected: CopyFrom skips it
            // and the collection starts empty.
            CopyFrom(list);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 移除所有元素
        /// </summary>
        protected override void ClearItems()
        {
            // Notifications are raised even when the collection was already empty.
            lock (m_SyncRoot)
            {
                base.ClearItems();

                OnPropertyChanged("Count"); //Linq绑定使用
                OnPropertyChanged("Item[]");//Linq绑定使用
                OnCollectionChanged();
            }
        }
        /// <summary>
        /// 复制一份集合
        /// </summary>
        /// <param name="collection"></param>
        private void CopyFrom(IEnumerable<T> collection)
        {
            // Items are added to the inner list directly, bypassing InsertItem, so filling the
            // collection during construction takes no lock and raises no events.
            IList<T> items = Items;
            if (collection != null && items != null)
            {
                using (IEnumerator<T> enumerator = collection.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        items.Add(enumerator.Current);
                    }
                }
            }
        }
        /// <summary>
        /// 添加：末尾的下标在锁内读取
        /// </summary>
        /// <param name="item"></param>
        public new void Add(T item)
        {
            // The lock is re-entered inside InsertItem, which is allowed because Monitor locks are
            // re-entrant. Holding it here keeps the end index read by base.Add and the insert
            // together.
            lock (m_SyncRoot)
            {
                base.Add(item);
            }
        }
        /// <summary>
        /// 插入 
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, T item)
        {
            lock (m_SyncRoot)
            {
                base.InsertItem(index, item);

                OnPropertyChanged("Count");  //Linq绑定使用
                OnPropertyChanged("Item[]"); //Linq绑定使用
                OnCollectionChanged();
            }
        }
        /// <summary>
        /// 移动元素
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        public void Move(int oldIndex, int newIndex)
        {
            MoveItem(oldIndex, newIndex);
        }
        /// <summary>
        /// 移动原属
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            lock (m_SyncRoot)
            {
                T item = this[oldIndex];

                // The base methods are called directly so the move raises one set of notifications
                // instead of a remove and an insert. Count is unchanged, so only "Item[]" is
                // raised. newIndex applies after removal: moving 0 to 2 in [a,b,c] gives [b,c,a].
                base.RemoveItem(oldIndex);
                base.InsertItem(newIndex, item);
                OnPropertyChanged("Item[]");//Linq绑定使用
                OnCollectionChanged();
            }
        }
        /// <summary>
        /// CollectionChanged 触发事件
        /// </summary>
        protected virtual void OnCollectionChanged()
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            Action<object> handler = CollectionChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 移除：元素的下标在锁内查找
        /// </summary>
        /// <param name="item"></param>
        public new bool Remove(T item)
        {
            lock (m_SyncRoot)
            {
                // base.Remove finds the index and calls RemoveItem, which raises the events; an
                // absent item returns false with no notification.
                return base.Remove(item);
            }
        }
        /// <summary>
        /// 移除指定元素
        /// </summary>
        /// <param name="index"></param>
        protected override void RemoveItem(int index)
        {
            lock (m_SyncRoot)
            {
                T item = this[index];
                base.RemoveItem(index);

                OnPropertyChanged("Count");//Linq绑定使用
                OnPropertyChanged("Item[]");//Linq绑定使用
                OnCollectionChanged();
            }
        }
        /// <summary>
        /// 设定制定原属
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void SetItem(int index, T item)
        {
            lock (m_SyncRoot)
            {
                T originalItem = this[index];
                base.SetItem(index, item);

                // Replacing an item does not change Count, so only the indexer change is
                // announced.
                OnPropertyChanged("Item[]");//Linq绑定使用
                OnCollectionChanged();
            }
        }
        #endregion
    }
}
