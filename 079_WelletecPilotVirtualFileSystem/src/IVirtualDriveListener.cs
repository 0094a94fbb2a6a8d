/*
 * Callback invoked on a write to the virtual drive.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IVirtualDriveListener
    {
        void OnWrite();
    }
}
