/*
 * Describes a navigation target for INavigationRequestHandler: an object Guid and long version, a
 * NavTargetType, object arguments and string key-value parameters.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Data
{
    public interface INavigationTarget
    {
        Guid ObjectId { get; }
        long Version { get; }
        NavTargetType Type { get; }
        object[] Args { get; }
        Dictionary<string, string> Parameters { get; }
    }
}
