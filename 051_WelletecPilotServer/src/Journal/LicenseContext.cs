/*
 * Immutable record of a license event that implements ILicenseContext. It holds the license type,
 * session id and person id alongside the common event fields, all fixed by the constructor.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class LicenseContext : ILicenseContext
    {
        public LicenseContext(EventKind eventKind, DateTime serverDateTime, string login, string address, int licenseType, Guid sessionId, int personId)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            LicenseType = licenseType;
            // The constructor takes sessionId before personId, so callers passing positional
            // arguments must keep that order.
            PersonId = personId;
            SessionId = sessionId;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public int LicenseType { get; }
        public int PersonId { get; }
        public Guid SessionId { get; }
    }
}
