/*
 * An obsolete settable pair of an id and an order, reached across application domains by
 * reference.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    [Obsolete]
    public class PluginStageObject : MarshalByRefObject, IStageObject
    {
        public Guid Id { get; set; }
        public int Order { get; set; }
    }
}
