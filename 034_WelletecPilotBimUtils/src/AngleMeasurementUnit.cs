/*
 * Lists the two units an angle value can be expressed in.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum AngleMeasurementUnit
    {
        Degree = 0,
        Radian = 1
    }
}
