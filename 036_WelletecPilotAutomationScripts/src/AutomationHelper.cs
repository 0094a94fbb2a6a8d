/*
 * Ends automation activities by returning already-faulted Tasks, so awaiting callers receive a
 * cancel or failure exception.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationHelper
    {
        public static Task ReturnFromCanceled(this AutomationActivity activity)
        {
            // Nothing is thrown here; the exception surfaces only when the returned Task is
            // awaited.
            return Task.FromException(new AutomationCanceledException());
        }

        public static Task ReturnFromFailed(this AutomationActivity activity, string message)
        {
            return Task.FromException(new AutomationException(message));
        }
    }
}
