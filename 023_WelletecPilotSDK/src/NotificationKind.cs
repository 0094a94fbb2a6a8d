namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Code of a notification: source kind * 100 + change kind (see the host's mapping).
    /// </summary>
    public enum NotificationKind : short
    {
        Unknown = 0
    }
}
