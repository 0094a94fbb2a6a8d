namespace Welletec.Pilot.BimViewer.Controls
{
    /// <summary>
    /// What becomes of values outside the chosen range: they take the colour of the nearer end,
    /// or they are not shown.
    /// </summary>
    public enum OutsideRangeBehavior
    {
        Clamp,
        Hide
    }
}
