/*
 * State-machine transition to a target state id with display name and position sources.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INTransition : IClonableTo<MTransition>
    {
        Guid StateTo { get; }

        string DisplayName { get; }

        string[] AvailableForPositionsSource { get; }
    }
}
