/*
 * Describes an immutable navigation target: object id, version, target type and string parameters,
 * all set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginNavigationTarget : MarshalByRefObject, INavigationTarget
    {
        public Guid ObjectId { get; }
        public long Version { get; }
        public NavTargetType Type { get; }

        public object[] Args
        {
            get
            {
                // Builds a new array from the parameter values on each read and drops the keys.
                // Because the constructor turns a null dictionary into an empty one, this gives an
                // empty array rather than failing.
                return Parameters.Values.ToArray();
            }
        }

        public Dictionary<string, string> Parameters { get; }

        public PluginNavigationTarget(Guid objectId, NavTargetType type, long version, Dictionary<string, string> parameters)
        {
            ObjectId = objectId;
            Type = type;
            Version = version;
            Parameters = parameters ?? new Dictionary<string, string>();
        }
    }
}
