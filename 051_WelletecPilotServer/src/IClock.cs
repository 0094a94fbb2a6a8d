/*
 * Gives access to the current UTC time through an interface.
 */
using System;

namespace Welletec.Pilot.Server
{
    public interface IClock
    {
        DateTime UtcNow { get; }
    }
}
