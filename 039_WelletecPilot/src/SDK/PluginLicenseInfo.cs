/*
 * A settable license status passed by reference across domains. IsCheated and IsCorrupted are
 * separate properties, and nothing here keeps them equal.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class PluginLicenseInfo : MarshalByRefObject, ILicenseInfo
    {
        public int ProductId { get; set; }
        public bool IsExpired { get; set; }

        [Obsolete("Use IsCorrupted instead")]
        public bool IsCheated { get; set; }

        public bool IsCorrupted { get; set; }
        public DateTime ExpirationDate { get; set; }

        [Obsolete]
        public int MaxLicensesCount { get; set; }
    }
}
