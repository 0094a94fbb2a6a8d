/*
 * Holds one change as the object before and after it, plus a history item id.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginChange : MarshalByRefObject, IChange
    {
        public IDataObject Old { get; set; }
        public IDataObject New { get; set; }
        public Guid HistoryItemId { get; set; }
    }
}
