/*
 * Contract for one object node: its identifier and a read-only map of named attribute values.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK
{
    public interface IObjectNodeContext
    {
        Guid ObjectNodeId { get; }

        IReadOnlyDictionary<string, object> Attributes { get; }
    }
}
