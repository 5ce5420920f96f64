namespace com.sap.nw.nwbc.util.cache
{
    /// <summary>
    /// What a cache entry holds.
    /// </summary>
    public enum NWBCCacheType
    {
        THEME
    }
}
