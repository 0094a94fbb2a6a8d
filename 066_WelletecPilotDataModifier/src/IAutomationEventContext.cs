/*
 * Read-only context for an automation event: a source object, a set of changes, the initiating
 * person, a changeset Guid and the event date.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;

    public interface IAutomationEventContext
    {
        INObject Source { get; }
        IEnumerable<INChange> Changes { get; }
        INPerson InitiatingPerson { get; }
        Guid ChangesetIdentity { get; }
        DateTime EventDate { get; }
    }
}
