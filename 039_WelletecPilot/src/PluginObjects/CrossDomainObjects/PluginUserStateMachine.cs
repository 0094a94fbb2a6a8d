/*
 * Models a user state machine that maps each state id to its transitions. Each transition names
 * its target state, a display name and the position sources it is available for.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginUserStateMachine : MarshalByRefObject, IUserStateMachine
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public IDictionary<Guid, IEnumerable<ITransition>> StateTransitions { get; set; }
    }

    public class PluginTransition : MarshalByRefObject, ITransition
    {
        public Guid StateTo { get; set; }
        public string DisplayName { get; set; }
        public string[] AvailableForPositionsSource { get; set; }
    }
}
