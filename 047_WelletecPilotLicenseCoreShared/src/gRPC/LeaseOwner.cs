/*
 * Mutable holder of the session, login and database name identifying who requests a lease.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class LeaseOwner
    {
        public Guid SessionId { get; set; }
        public string Login { get; set; }
        public string DatabaseName { get; set; }
    }
}
