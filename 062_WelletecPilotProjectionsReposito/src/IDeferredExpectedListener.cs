namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Marks a listener that expects the notifications raised before it subscribed: the
    /// repository's DeferredNotifier keeps those and hands them to it on subscribing.
    /// </summary>
    public interface IDeferredExpectedListener
    {
    }
}
