namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// The host shows the balloon with the tray icon of the same member name.
    /// </summary>
    public enum PilotBalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
