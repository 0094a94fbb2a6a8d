/*
 * Changeset states; the members are unnumbered, so they take the values 0, 1 and 2 in order.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public enum ChangesetStatus
    {
        Enqueued,
        Completed,
        Error
    }
}
