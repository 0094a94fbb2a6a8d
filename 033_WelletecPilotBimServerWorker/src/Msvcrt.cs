/*
 * Exposes the C runtime's _resetstkoflw, which restores the stack guard page after overflow, via
 * P/Invoke.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Worker
{
    public static class Msvcrt
    {
        #region _resetstkoflw

        [DllImport("msvcrt.dll", SetLastError = true)]
        public static extern int _resetstkoflw();
        #endregion

    }
}
