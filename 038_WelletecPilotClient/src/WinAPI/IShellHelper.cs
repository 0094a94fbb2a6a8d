/*
 * Declares one call that tells the Windows shell a path has changed.
 */
namespace Welletec.Pilot.Client.WinAPI
{
    public interface IShellHelper
    {
        void NotifyShellOfChange(string path);
    }
}
