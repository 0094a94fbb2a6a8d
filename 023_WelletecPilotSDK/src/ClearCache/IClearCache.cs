/*
 * Contract for a cache-clearing job: GetInfo fills a ClearCacheInfo, ExecuteClearCache and
 * StopClearCache run and halt it, and progress comes through the event.
 */
using System;

namespace Welletec.Pilot.SDK.ClearCache
{
    public interface IClearCache
    {
        string Title { get; }
        event EventHandler<ClearCacheProgressChangedEventArgs> ClearCacheProgressChanged;
        void GetInfo(ClearCacheInfo clearCacheInfo);
        void ExecuteClearCache();
        void StopClearCache();
    }
}
