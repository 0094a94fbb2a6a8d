using System;

namespace Welletec.Pilot.Server.Core.gRPC.Sessions.Client
{
    /// <summary>
    /// One client session as the session store keeps it. LastSeenUtc is a UTC time.
    /// </summary>
    public class SessionRecord
    {
        public Guid SessionId { get; set; }

        public string Login { get; set; }

        public string DatabaseName { get; set; }

        public string SelfIdentity { get; set; }

        public string Ip { get; set; }

        public string PositionPath { get; set; }

        public DateTime LastSeenUtc { get; set; }
    }
}
