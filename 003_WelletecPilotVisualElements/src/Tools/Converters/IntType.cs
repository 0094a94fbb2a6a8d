/*
 * Sign category of an integer: positive, negative or zero.
 */
namespace Welletec.Pilot.VisualElements.Tools.Converters
{
    public enum IntType
    {
        Positive, Negative, Zero
    }
}
