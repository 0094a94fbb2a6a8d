using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationEventContext : IAutomationEventContext
    {
        public AutomationEventContext(INObject source, IEnumerable<INChange> changes, INPerson person, DateTime eventDate, Guid changesetIdentity)
        {
            Source = source;
            Changes = changes;
            InitiatingPerson = person;
            EventDate = eventDate;
            ChangesetIdentity = changesetIdentity;
        }

        /// <summary>
        /// Uses an empty change list, so Changes is never null for events that carry no attribute
        /// changes.
        /// </summary>
        public AutomationEventContext(INObject source, INPerson person, DateTime eventDate, Guid changesetIdentity) :
            this(source, new List<INChange>(), person, eventDate, changesetIdentity)
        {
        }

        /// <summary>
        /// Source object of automation activity
        /// </summary>
        public INObject Source { get; }
        /// <summary>
        /// Provided changes by automation event
        /// This property contains changes only if activity is subscribed by <see cref="NotificationKind"/>.AttributesChanged to <see cref="Source"/>
        /// </summary>
        public IEnumerable<INChange> Changes { get; }
        /// <summary>
        /// Person who make changes triggered automation activity
        /// </summary>
        public INPerson InitiatingPerson { get; }
        /// <summary>
        /// Changeset identity triggered automation activity execution
        /// </summary>
        public Guid ChangesetIdentity { get; }
        /// <summary>
        /// Date when event is triggered
        /// </summary>
        public DateTime EventDate { get; }
    }
}
