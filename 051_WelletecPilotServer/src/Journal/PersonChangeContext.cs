/*
 * Immutable record of a person change that implements IPersonChangedContext. The constructor
 * stores the common event fields, the changed person's id as PersonId and the supplied change
 * entries as PersonChangeData.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class PersonChangeContext : IPersonChangedContext
    {
        public PersonChangeContext(EventKind eventKind,
            DateTime serverDateTime,
            string login,
            string address,
            int changedPersonId,
            IReadOnlyList<IPersonChangeData> changeData)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            PersonId = changedPersonId;
            // Only the list reference is assigned, so later changes to that list show through this
            // property.
            PersonChangeData = changeData;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string Login { get; }
        public string IpAddress { get; }
        public int PersonId { get; }
        public IReadOnlyList<IPersonChangeData> PersonChangeData { get; }
    }
}
