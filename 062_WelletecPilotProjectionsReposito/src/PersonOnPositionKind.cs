namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Main is 0 and therefore the default.
    /// </summary>
    public enum PersonOnPositionKind
    {
        Main,
        Active,
        // Named by the desktop client (038).
        AllType
    }
}
