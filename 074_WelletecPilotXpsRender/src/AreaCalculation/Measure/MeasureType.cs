/*
 * Length is 0, so it is also the default value of an unset MeasureType; Area is 1.
 */
namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    public enum MeasureType
    {
        Length,
        Area
    }
}
