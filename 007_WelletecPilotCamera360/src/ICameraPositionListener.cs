/*
 * Receives camera changes: the angle theta and the field of view.
 */
namespace Welletec.Pilot.Camera360
{
    public interface ICameraPositionListener
    {
        void OnPositionChanged(double theta);
        void OnFieldOfViewChanged(double fieldOfView);
    }
}
