namespace Welletec.Pilot.ThreeDStorageLinux.Stubs.Dummy
{
    /// <summary>
    /// The client's extensions as the tray controller takes them. The Linux client loads no
    /// extensions, so nothing is asked of them.
    /// </summary>
    public interface IExtensionsObserver
    {
    }
}
