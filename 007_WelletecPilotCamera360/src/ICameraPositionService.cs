/*
 * Sets the camera's angle theta and its field of view.
 */
namespace Welletec.Pilot.Camera360
{
    public interface ICameraPositionService
    {
        void SetTheta(double theta);
        void SetFieldOfView(double angle);
    }
}
