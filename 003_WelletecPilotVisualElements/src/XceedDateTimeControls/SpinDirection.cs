/*
 * Left or right side placement, and the direction of one spin step.
 */
namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    public enum Location
    {
        Left,
        Right
    }

    public enum SpinDirection
    {
        Increase,
        Decrease
    }
}
