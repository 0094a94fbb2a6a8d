/*
 * Declares native entry points for registering and removing a vectored exception handler, setting
 * a thread's stack guarantee and restoring the stack guard page. Every import sets SetLastError,
 * so a failure code can be read through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Worker
{
    /// <summary>
    /// AddVectoredExceptionHandler returns a handle for RemoveVectoredExceptionHandler, or zero on
    /// failure. SetThreadStackGuarantee reads the requested size through the pointer and writes the
    /// previous guarantee back to it.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms686939.aspx
        /// </summary>    
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr AddVectoredExceptionHandler(IntPtr FirstHandler, PVECTORED_EXCEPTION_HANDLER VectoredHandler);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms683236.aspx
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr RemoveVectoredExceptionHandler(IntPtr InstalledHandler);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms686857.aspx
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern unsafe bool SetThreadStackGuarantee(int* StackSizeInBytes);
    }

    /// <summary>
    /// _resetstkoflw returns nonzero once the guard page is restored and zero if it cannot be
    /// restored.
    /// </summary>
    public static class Msvcrt
    {
        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/t296ys27.aspx
        /// </summary>
        [DllImport("msvcrt.dll", SetLastError = true)]
        public static extern int _resetstkoflw();
    }
}
