/*
 * Obsolete per-event hooks superseded by IUserActionAppender. Each takes a modifier backend and a
 * typed context and returns a string, covering position, person-on-position and changeset events.
 */
using System;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [Obsolete("Use IUserActionAppender instead")]
    public interface IUserActionLogExtension
    {
        string ProcessPositionChanged(IModifierBackend backend, IPositionChangedContext context);
        
        string ProcessPersonOnPosition(IModifierBackend backend, IPersonPositionChangedContext context);

        string ProcessChanges(IModifierBackend backend, IChangesetContext context);
    }
}
