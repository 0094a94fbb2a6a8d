/*
 * AbsolutelyDifferent is 0, so it, not None, is the default value of an unset CompareResult.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
    public enum CompareResult
    {
        AbsolutelyDifferent,
        Identical,
        None,
        Error,
        Different,
    }
}
