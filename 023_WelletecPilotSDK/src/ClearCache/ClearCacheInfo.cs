using System;

namespace Welletec.Pilot.SDK.ClearCache
{
    /// <summary>
    /// Filled in by each cache owner: how many files it would remove and their size in bytes.
    /// </summary>
    public class ClearCacheInfo : MarshalByRefObject
    {
        public int FileCount { get; set; }
        public long Size { get; set; }
    }
}
