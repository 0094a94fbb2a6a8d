/*
 * Callbacks for invalidating state or item and for write activity.
 */
namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IObjectStreamListener
    {
        void InvalidateState();
        void InvalidateItem();
        void OnWriteActivity();
    }
}
