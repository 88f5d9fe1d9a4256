using System.Collections.Generic;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 线程安全的键值缓存
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> data = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { lock (data) return data[key]; }
            set { lock (data) data[key] = value; }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (data) return data.TryGetValue(key, out value);
        }
    }
}
