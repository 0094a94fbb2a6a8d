/*
 * Lets camera position listeners register for change notifications and unregister again.
 */
namespace Welletec.Pilot.Camera360
{
    public interface ICameraPositionObservable
    {
        void Subscribe(ICameraPositionListener listener);
        void Unsubscribe(ICameraPositionListener listener);
    }
}
