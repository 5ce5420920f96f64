using System;
using System.Collections.Generic;
using System.IO;

namespace com.sap.nw.nwbc.util.cache
{
    /// <summary>
    /// Hands out one CacheManager a cache type, kept in a folder of that type's name under the
    /// user's local application data.
    /// </summary>
    public static class CacheManagerFactory
    {
        private static readonly Dictionary<CacheManagerType, CacheManager> __managers = new Dictionary<CacheManagerType, CacheManager>();

        public static CacheManager GetCacheManager(CacheManagerType type)
        {
            lock(__managers)
            {
                CacheManager manager;
                if(!__managers.TryGetValue(type, out manager))
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UiUtil", "Cache", type.ToString());
                    manager = new CacheManager(folder);
                    __managers[type] = manager;
                }
                return manager;
            }
        }

        /// <summary>
        /// loadCache reads the index from disk now; maxEntries limits the entries that SaveAll
        /// keeps, 0 for no limit.
        /// </summary>
        public static CacheManager GetCacheManager(CacheManagerType type, bool loadCache, int maxEntries)
        {
            var manager = GetCacheManager(type);
            manager.MaxEntries = maxEntries;
            if(loadCache)
            {
                manager.LoadCache();
            }
            return manager;
        }
    }
}
