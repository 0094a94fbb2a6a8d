/*
 * Internal contract that decides from a name alone whether a file is temporary.
 */
namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    internal interface ITempFileDetector
    {
        bool IsTempFile(string name);
    }
}
