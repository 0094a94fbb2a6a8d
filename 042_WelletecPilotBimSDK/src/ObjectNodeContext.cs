/*
 * Immutable holder that carries a node identifier and its attributes.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use it through a
    /// proxy.
    /// </summary>
    public class ObjectNodeContext : MarshalByRefObject, IObjectNodeContext
    {
        public Guid ObjectNodeId { get; }

        public IReadOnlyDictionary<string, object> Attributes { get; }

        public ObjectNodeContext(Guid nodeId, IReadOnlyDictionary<string, object> attributes)
        {
            ObjectNodeId = nodeId;
            // Keeps the caller's dictionary reference as given, without copying it or checking for
            // null.
            Attributes = attributes;
        }
    }
}
