/*
 * Holds a single exact value, of any type, as an IBimIdsSingeValue.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimIdsExact : IBimIdsSingeValue
    {
        public object Value { get; set; }
    }
}
