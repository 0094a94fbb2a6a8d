namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// A value of an IDS requirement as the model checker reads it: a single value (exact or
    /// pattern, IBimIdsSingeValue) or a range (BimIdsRange).
    /// </summary>
    public interface IBimIdsValue
    {
    }
}
