using System;

namespace Welletec.Pilot.RedisConnector.gRPC.Session
{
    /// <summary>
    /// Lifetime settings of the session stores. A session expires SessionTtl after its last
    /// activity; activity is written at most once per ActivityTouchInterval, which must be
    /// positive and shorter than SessionTtl.
    /// </summary>
    public sealed class SessionStoreOptions
    {
        public TimeSpan SessionTtl { get; set; }

        public TimeSpan ActivityTouchInterval { get; set; }
    }
}
