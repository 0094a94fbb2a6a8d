/*
 * Records an object state with the time it was set and the person and position ids tied to it.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginStateInfo : MarshalByRefObject, IStateInfo
    {
        public ObjectState State { get; set; }
        public DateTime Date { get; set; }
        public int PersonId { get; set; }
        public int PositionId { get; set; }
    }
}
