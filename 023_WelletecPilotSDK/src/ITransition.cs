/*
 * Describes a move to the state with Guid StateTo, with a display name and a string array of
 * position sources.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ITransition
    {
        Guid StateTo { get; }
        string DisplayName { get; }
        string[] AvailableForPositionsSource { get; }
    }
}
