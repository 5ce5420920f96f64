namespace com.sap.nw.nwbc.util.cache
{
    /// <summary>
    /// Each type has a cache folder of its own.
    /// </summary>
    public enum CacheManagerType
    {
        THEME_CACHE
    }
}
