/*
 * Describes report items that expose a Guid identifier.
 */
using System;

namespace Welletec.Pilot.Pilot.Reports
{
    public interface IWithId
    {
        Guid Id { get; }
    }
}
