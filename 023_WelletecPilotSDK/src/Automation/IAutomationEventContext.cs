using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK.Automation
{
    /// <summary>
    /// The event an automation step runs for: the object it happened to, its changes, who made them
    /// and when.
    /// </summary>
    public interface IAutomationEventContext
    {
        IDataObject Source { get; }
        IEnumerable<IChange> Changes { get; }
        IPerson InitiatingPerson { get; }
        DateTime EventDate { get; }
    }
}
