/*
 * A cancellation kind of AutomationException that carries no message.
 */
namespace Welletec.Pilot.SDK.Automation
{
    public class AutomationCanceledException : AutomationException
    {
        public AutomationCanceledException()
        {
            
        }
    }
}
