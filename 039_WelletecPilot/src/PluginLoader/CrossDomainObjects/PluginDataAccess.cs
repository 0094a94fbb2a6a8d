/*
 * A settable IAccess property bag. Because it is a MarshalByRefObject, a caller in another
 * application domain reads each property through a remote proxy call.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataAccess : MarshalByRefObject, IAccess
    {
        public AccessLevel AccessLevel { get; set; }
        public DateTime ValidThrough { get; set; }
        public bool IsInheritable { get; set; }
        public AccessInheritance Inheritance { get; set; }
        public bool IsInherited { get; set; }
        public AccessType Type { get; set; }
        public int[] TypeIds { get; set; }
    }
}
