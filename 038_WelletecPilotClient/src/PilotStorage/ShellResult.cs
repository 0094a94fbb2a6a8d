/*
 * Two-valued result code; ComVisible(false) keeps this enum out of the types exposed to COM.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    public enum ShellResult
    {
        Ok,
        Error
    }
}
