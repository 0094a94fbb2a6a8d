namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Whether the current person is subscribed to an object of the drive. The session reports
    /// Self, Other or Unsubscribed; the commands read Self as Subscribed and Unsubscribed as None.
    /// </summary>
    public enum SubscriptionState
    {
        None = 0,
        Unsubscribed = None,
        Self = 1,
        Subscribed = Self,
        Other = 2
    }
}
