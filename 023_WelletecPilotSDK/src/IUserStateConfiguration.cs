/*
 * Refers to a user state machine by its Guid.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IUserStateConfiguration
    {
        Guid StateMachineId { get; }
    }
}
