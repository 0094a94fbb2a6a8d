/*
 * Event data for IClearCache.ClearCacheProgressChanged, holding a settable progress value and its
 * total.
 */
using System;

namespace Welletec.Pilot.SDK.ClearCache
{
    public class ClearCacheProgressChangedEventArgs : EventArgs
    {
        public int ProgressValue { get; set; }
        public int ProgressTotal { get; set; }
    }
}
