/*
 * Holds a single pattern value, of any type, as an IBimIdsSingeValue.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimIdsPattern : IBimIdsSingeValue
    {
        public object Value { get; set; }
    }
}
