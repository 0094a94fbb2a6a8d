/*
 * Marks an automation run that was cancelled. It is a subtype of AutomationException, so catch
 * blocks for the base type also catch it.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationCanceledException : AutomationException
    {
        public AutomationCanceledException()
        {
        }
    }
}
