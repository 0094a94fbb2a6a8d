/*
 * Sources for coloring point clouds: point color, custom color, or intensity or altitude
 * gradients.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum PointCloudColorSource
    {
        PointColor,
        CustomColor,
        IntensityGradient,
        AltitudeGradient
    }
}
