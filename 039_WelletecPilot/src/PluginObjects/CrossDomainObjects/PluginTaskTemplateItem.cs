/*
 * Represents a node in a task template tree: a type id, named attribute values, attachment ids and
 * child items of the same kind.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginTaskTemplateItem : MarshalByRefObject, ITaskTemplateItem
    {
        public int TypeId { get; set; }

        public IEnumerable<ITaskTemplateItem> Children { get; set; }

        public IDictionary<string, object> Attributes { get; set; }

        public IEnumerable<Guid> Attachments { get; set; }
    }
}
