namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    /// <summary>
    /// The drive's answers to the mount library's file requests; the thread wrapper, the logger and
    /// the drive itself all stand in this place, so it carries the library's dispatch calls.
    /// </summary>
    public interface IVirtualDrive : global::Pfm.FormatterDispatch
    {
    }
}
