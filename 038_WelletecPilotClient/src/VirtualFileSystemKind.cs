namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The driver the client's virtual drive is mounted with: WinFsp or Pismo File Mount. Stored
    /// by name in the registry.
    /// </summary>
    public enum VirtualFileSystemKind
    {
        Fsp,
        Pfm
    }
}
