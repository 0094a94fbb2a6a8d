/*
 * Versioned metadata bundling object types, user states, state machines and automation scripts,
 * exposed as a DMetadata both through Dto and through Clone.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INMetadata : IProvideDto<DMetadata>, IClonableTo<DMetadata>
    {
        /// <summary>
        /// Metadata version
        /// </summary>
        long Version { get; }

        IReadOnlyList<INType> Types { get; }

        IReadOnlyList<INUserState> UserStates { get; }

        IReadOnlyCollection<INUserStateMachine> StateMachines { get; }

        IReadOnlyList<AutomationScript> AutomationConfig { get; }
    }
}
