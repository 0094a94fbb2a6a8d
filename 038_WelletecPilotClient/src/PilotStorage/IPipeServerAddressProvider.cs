/*
 * Maps a path to a pipe server address; ComVisible(false) hides it from COM.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    public interface IPipeServerAddressProvider
    {
        string GetAddress(string path);
    }
}
