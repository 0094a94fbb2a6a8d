namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Why the local storage reports a change: items being loaded, or an update. The client casts
    /// its storage's trigger into it by value.
    /// </summary>
    public enum NotificationTrigger
    {
        Loading,
        Update
    }
}
