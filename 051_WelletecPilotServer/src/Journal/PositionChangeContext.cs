/*
 * Immutable record of a position change that implements IPositionChangedContext. Besides the
 * common event fields it carries two organisation-unit values, Created and Updated, stored exactly
 * as the constructor receives them.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class PositionChangeContext : IPositionChangedContext
    {
        public PositionChangeContext(EventKind eventKind, DateTime serverDateTime, string login, string address, INOrganisationUnit created, INOrganisationUnit updated)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            // Nothing checks these values, so a null passed by the caller is stored as null.
            Created = created;
            Updated = updated;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public INOrganisationUnit Created { get; }

        public INOrganisationUnit Updated { get; }
    }
}
