/*
 * Callbacks for invalidating state or the item, and for reporting write activity.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IObjectStreamListener
    {
        void InvalidateState();
        void InvalidateItem();
        void OnWriteActivity();
    }
}
