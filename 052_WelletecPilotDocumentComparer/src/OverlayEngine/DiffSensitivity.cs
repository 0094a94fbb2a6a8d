namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// How strictly the overlay compare tells a changed drawing from rendering noise: the
    /// document tab's "sensitivity" menu (low, medium, high) in overlay mode.
    /// </summary>
    public enum DiffSensitivity
    {
        Soft,
        Medium,
        Strict
    }
}
