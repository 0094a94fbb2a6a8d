namespace Welletec.Pilot.Core
{
    /// <summary>
    /// The drive's media label; also the middle of the mount folder's name (client name + label +
    /// user), so the stale mount folders of a client are found by it.
    /// </summary>
    public static class VirtualDriveLabel
    {
        public static string Value => "Pilot-Storage";
    }
}
