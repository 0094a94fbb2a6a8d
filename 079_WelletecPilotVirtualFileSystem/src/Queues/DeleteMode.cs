/*
 * Chooses whether a deletion only marks an item or removes its content.
 */
namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public enum DeleteMode
    {
        MarkAsDeleted,
        DeleteContent
    }
}
