/*
 * Swaps an equal session in a HashSet for the given instance and reports whether an equal one was
 * already there.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.LicenseCoreShared
{
    public static class UserSessionExtension
    {
        public static bool Replace(this HashSet<UserSession> userSessionList, UserSession session)
        {
            // Removing first matters because Add alone would keep the old instance whenever an
            // equal one exists.
            var res = userSessionList.Remove(session);
            userSessionList.Add(session);
            return res;
        }
    }
}
