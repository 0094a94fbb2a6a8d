using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Worker
{
    /// <summary>
    /// This class implements calls to the msvcrt.dll
    /// to support Vectored Exception Handling
    /// </summary>
    public static class Msvcrt
    {
        /// <summary>
        /// Restores the program stack to its original state after a stack overflow
        /// exception has been handled.
        /// </summary>
        /// <returns>Value greater than zero on success.</returns>
        [DllImport("msvcrt.dll", SetLastError = true)]
        public static extern int _resetstkoflw();
    }
}
