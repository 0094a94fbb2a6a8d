/*
 * Describes a report item by id, name and type, with a set of source type names in which duplicate
 * names collapse.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginDataReportItem : MarshalByRefObject, IReportItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IType Type { get; set; }
        public HashSet<string> SourceTypesNames { get; set; }
    }
}
