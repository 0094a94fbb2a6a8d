/*
 * A settable pair of an object id and a type id, reached from other application domains by
 * reference.
 */
using System;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginChild : MarshalByRefObject, IChild
    {
        public Guid ObjectId
        {
            get; set;
        }

        public int TypeId
        {
            get; set;
        }
    }
}
