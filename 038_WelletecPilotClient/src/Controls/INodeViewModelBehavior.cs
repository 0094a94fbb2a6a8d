/*
 * Behavior hooks for cancelled child loading and for notification timer ticks.
 */
namespace Welletec.Pilot.Client.Controls
{
    public interface INodeViewModelBehavior
    {
        void OnCancelLoadChildren();
        void OnNotificationMessageTimerTick();
    }
}
