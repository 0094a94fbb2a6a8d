using System;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Admin
{
    /// <summary>
    /// One administrator session as the admin session store keeps it. LastSeenUtc is a UTC time.
    /// </summary>
    public class AdminSessionRecord
    {
        public Guid SessionId { get; set; }

        public string Login { get; set; }

        public DateTime LastSeenUtc { get; set; }
    }
}
