namespace com.sap.nw.nwbc.util.cache
{
    /// <summary>
    /// One entry of a cache's index. fileName is relative to the cache folder; expirationDate is
    /// local time as yyyyMMddHHmmss.
    /// </summary>
    public class NWBCCacheEntry
    {
        public string id;
        public string fileName;
        public string serverTimeStamp;
        public string expirationDate;
        public NWBCCacheType type;
    }
}
