/*
 * Wraps the process-wide MemoryCache with typed reads and absolute expiry. Get and GetAdd treat a
 * missing key, or a value of another type, as a miss. Key collections are HashSets stored under
 * their own key; one lock serializes the read, modify and write of those sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace VeteransAffairs.Registries.Business.Utilities
{
    /// <summary>The application cache; lifetimes are given in minutes.</summary>
    public static class CacheHelper
    {
        static readonly ObjectCache Cache = MemoryCache.Default;
        static readonly object Lock = new object();

        public static T Get<T>(string key)
        {
            object value = Cache.Get(key);
            // On a miss this returns default(T), for example 0 for int, which callers cannot tell
            // apart from a cached 0.
            return value is T ? (T)value : default(T);
        }

        public static void Add<T>(string key, T value, int minutes)
        {
            // MemoryCache does not accept null values, so storing null removes the key instead.
            if (value == null)
                Clear(key);
            else
                Cache.Set(key, value, DateTimeOffset.Now.AddMinutes(minutes));
        }

        /// <summary>The cached value, or the factory's value, which is then cached.</summary>
        public static T GetAdd<T>(string key, Func<T> factory, int minutes)
        {
            object value = Cache.Get(key);
            if (value is T)
                return (T)value;
            // If two threads miss at the same time, each runs the factory and the later Add
            // overwrites the earlier one.
            T created = factory();
            Add(key, created, minutes);
            return created;
        }

        public static void Clear(string key)
        {
            Cache.Remove(key);
        }

        /// <summary>Records a cache key in a named collection, so RemoveCollection can clear them all.</summary>
        public static void AddKeyToCollection(string collectionKey, string key)
        {
            lock (Lock)
            {
                var keys = Get<HashSet<string>>(collectionKey) ?? new HashSet<string>();
                keys.Add(key);
                // The set never expires, so the key list outlives the entries it names until
                // RemoveCollection clears it.
                Cache.Set(collectionKey, keys, ObjectCache.InfiniteAbsoluteExpiration);
            }
        }

        public static void RemoveCollection(string collectionKey)
        {
            lock (Lock)
            {
                var keys = Get<HashSet<string>>(collectionKey);
                if (keys != null)
                    foreach (string key in keys)
                        Clear(key);
                Clear(collectionKey);
            }
        }
    }
}
