/*
 * Records one history entry: its id, the object's id and the object itself, with the reason,
 * creation time and creator id.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginHistoryItem : MarshalByRefObject, IHistoryItem
    {
        public Guid Id { get; set; }
        public Guid ObjectId { get; set; }
        public string Reason { get; set; }
        public DateTime Created { get; set; }
        public int CreatorId { get; set; }
        public IDataObject Object { get; set; }
    }
}
