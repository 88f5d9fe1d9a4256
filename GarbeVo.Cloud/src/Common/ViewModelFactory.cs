/*
 * Caches view models in one static dictionary keyed by type full name, optionally extended by an
 * id, so repeated requests for the same key return the same instance. The parameterless
 * GetViewModel and the data overload create a missing instance through Activator and store it
 * unless isCache is false. The id-only overload only looks up and gives null when nothing is
 * cached under the key. ReMoveCacheVm builds the same type-plus-id key, so the next request with
 * that id creates a fresh instance.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;

namespace GarbeVo.Cloud.Common
{
    public class ViewModelFactory
    {
        /// <summary>
        /// Keys are either the type full name alone or the full name with an id appended; all
        /// overloads share this one map.
        /// </summary>
        private static Dictionary<string, Object> vmMap = new Dictionary<string, object>();
        /// <summary>
        /// 根据type的Fullname获取 又缓存的vm
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="isCache"></param>
        /// <returns></returns>
        public static T GetViewModel<T>(bool isCache=true)where T :ViewModelBase
        {
            Type type = typeof(T);
            // A cached instance is returned even when isCache is false; isCache only decides
            // whether a newly created instance is stored.
            if (vmMap.ContainsKey(type.FullName))
            {
                return (T)vmMap[type.FullName];
            }
            else
            {
                var result = Activator.CreateInstance(type);
                if (isCache)
                {
                    vmMap.Add(type.FullName, result);
                }
               return (T)result;
            }
        }
        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        public static void ReMoveCacheVm<T>(string id)
        {
            // For example, T Ns.ChatVm with id "42" gives key Ns.ChatVm42; a key that is not
            // present is ignored.
            string key = typeof(T).FullName  + id;
            if (vmMap.ContainsKey(key))
            {
                vmMap.Remove(key);
            }
        }
        /// <summary>
        /// 根据type的Fullname获取 又缓存的vm
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="isCache"></param>
        /// <returns></returns>
        public static T GetViewModel<T>(Object[] data, string id, bool isCache = true) where T : ViewModelBase
        {
            Type type = typeof(T);
            // data reaches the constructor only when the key is missing; a cached instance is
            // returned without it.
            if (vmMap.ContainsKey(type.FullName + id))
            {
                return (T)vmMap[type.FullName + id];
            }
            else
            {
               
                var result = Activator.CreateInstance(type, data);
                if (isCache)
                {
                    vmMap.Add(type.FullName + id, result);
                }
                return (T)result;
            }
        }
        /// <summary>
        /// 根据type的Fullname获取 又缓存的vm
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetViewModel<T>(string id) where T : ViewModelBase
        {
            Type type = typeof(T);
            if (vmMap.ContainsKey(type.FullName+id))
            {
                return (T)vmMap[type.FullName + id];
            }
            else
            {
                // default(T) is null here because T must be a class that derives from
                // ViewModelBase.
                return default(T);
            }
        }

    }
}
