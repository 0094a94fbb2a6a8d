/*
 * Carries the data of one automation event as settable properties. Deriving from
 * MarshalByRefObject lets code in another application domain read it through a proxy instead of a
 * copy.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;
using IAutomationEventContext = Welletec.Pilot.SDK.Automation.IAutomationEventContext;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginAutomationEventContext : MarshalByRefObject, IAutomationEventContext
    {
        public IDataObject Source { get; set; }
        public IEnumerable<IChange> Changes { get; set; }
        public IPerson InitiatingPerson { get; set; }
        public DateTime EventDate { get; set; }
    }
}
