/*
 * Holds only the id of the user state machine to use.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginUserStateConfiguration : MarshalByRefObject, IUserStateConfiguration
    {
        public Guid StateMachineId { get; set; }
    }
}
