/*
 * An obsolete settable workflow description with an id, a title, a description and attachment ids,
 * reached across application domains by reference.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    [Obsolete]
    public class PluginWorkflowObject : MarshalByRefObject, IWorkflowObject
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public IEnumerable<Guid> InitiatorAttachments { get; set; }
    }
}
