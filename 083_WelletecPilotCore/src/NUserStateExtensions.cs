/*
 * Checks whether a user state's Id equals the system "none" state ID or the task-revoked state ID.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class NUserStateExtensions
    {
        public static bool IsEmptyState(this INUserState state)
        {
            return state.Id == SystemStates.NONE_STATE_ID;
        }

        public static bool IsRevokedState(this INUserState state)
        {
            return state.Id == SystemStates.TASK_REVOKED_STATE_ID;
        }
    }
}
