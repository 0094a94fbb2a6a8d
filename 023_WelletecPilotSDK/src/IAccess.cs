/*
 * One access grant: AccessLevel, expiry time, and flags for whether it can be inherited and
 * whether it was.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IAccess
    {
        AccessLevel AccessLevel { get; }
        DateTime ValidThrough { get; }
        bool IsInheritable { get; }
        bool IsInherited { get; }
    }
}
