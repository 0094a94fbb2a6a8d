/*
 * A settable pair of Order and Position ints, reached across application domains by reference.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataPosition : MarshalByRefObject, IPosition
    {
        public int Order { get; set; }
        public int Position { get; set; }
    }
}
