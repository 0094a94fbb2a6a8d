namespace Welletec.Pilot.Controls
{
    /// <summary>
    /// The server's file system as seen from an administration tool.
    /// </summary>
    public interface IRemoteFileSystem
    {
        string GetParentFolder(string path);
    }
}
