/*
 * Default camera angle value, held as a float constant.
 */
namespace Welletec.Pilot.BimUtils
{
    public static class Settings
    {
        public const float CAMERA_ANGLE_DEFAULT_VALUE = 0.78f;
    }
}
