/*
 * Immutable record of a changeset event that implements IChangesetContext. The constructor stores
 * the event kind, server time, login, address, target object id, list of changes and error string,
 * and get-only properties expose them.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class ChangesetContext : IChangesetContext
    {
        public ChangesetContext(EventKind eventKind, DateTime serverDateTime, string login, string address, Guid objectId, IReadOnlyList<INChange> changes, string errorString)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            ObjectId = objectId;
            // Only the list reference is assigned, so this property shows whatever list the caller
            // passed.
            Changes = changes;
            ErrorString = errorString;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public Guid ObjectId { get; }

        public IReadOnlyList<INChange> Changes { get; }

        public string ErrorString { get; }
    }
}
