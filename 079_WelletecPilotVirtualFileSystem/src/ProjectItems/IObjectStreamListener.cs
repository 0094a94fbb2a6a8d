/*
 * Receives invalidation and write-activity callbacks about an object's stream.
 */
namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IObjectStreamListener
    {
        void InvalidateState();
        void InvalidateItem();
        void OnWriteActivity();
    }
}
