using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Worker
{
    /// <summary>
    /// the return value from the custom exception delegate    
    /// </summary>
    public enum VEH : long
    {
        /// <summary>
        /// Passes the exception to the next custom handler
        /// </summary>
        EXCEPTION_CONTINUE_SEARCH = 0x0L,

        /// <summary>
        /// Executes the first handler, shows messagebox..
        /// </summary>
        EXCEPTION_EXECUTE_HANDLER = 0x1L,

        /// <summary>
        /// Ignores this exception, and continues execution
        /// </summary>
        EXCEPTION_CONTINUE_EXECUTION = -0x1L
    }
    
    /// <summary>
    /// Callback signature for AddVectoredExceptionHandler; the value it returns decides whether the
    /// exception search continues or execution resumes.
    /// </summary>
    public delegate VEH PVECTORED_EXCEPTION_HANDLER(
    ref EXCEPTION_POINTERS exceptionPointers);

    /// <summary>
    /// EXCEPTION_POINTERS structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EXCEPTION_POINTERS
    {
        /// <summary>
        /// Points to a EXCEPTION_RECORD structure
        /// </summary>
        public unsafe EXCEPTION_RECORD* ExceptionRecord;

        /// <summary>
        /// Points to a CONTEXT structure
        /// </summary>
        public IntPtr Context;
    }

    /// <summary>
    /// EXCEPTION_RECORD structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EXCEPTION_RECORD
    {
        /// <summary>
        /// Exception Code
        /// </summary>
        public uint ExceptionCode;

        /// <summary>
        /// Exception Flags
        /// </summary>
        public uint ExceptionFlags;

        /// <summary>
        /// Pointer to EXCEPTION_RECORD
        /// </summary>
        public unsafe EXCEPTION_RECORD* ExceptionRecord;

        /// <summary>
        /// Exception address
        /// </summary>
        public IntPtr ExceptionAddress;

        /// <summary>
        /// Number Parameters
        /// </summary>
        public uint NumberParameters;
        
        /// <summary>
        /// Exception Information
        /// </summary>
        public unsafe IntPtr* ExceptionInformation;
    }

    /// <summary>
    /// This class implements the calls to kernel32.dll
    /// to support Vectored Exception Handling
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// Registers a vectored exception handler    
        /// </summary>                                     
        /// <returns>
        /// If AddVectoredExceptionHandler succeeds, the return value is the first handler's
        /// encoded pointer.
        /// If AddVectoredExceptionHandler fails, the return value is NULL.
        /// To get extended error information, call GetLastError.
        /// </returns>                                   
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr
            AddVectoredExceptionHandler(
            IntPtr FirstHandler,
            PVECTORED_EXCEPTION_HANDLER VectoredHandler);

        /// <summary>
        /// Unregisters a vectored exception handler.
        /// </summary>
        /// <returns>
        /// If RemoveVectoredExceptionHandler succeeds, the return value is a nonzero value.
        /// If the function fails, the return value is zero. To get extended error information, 
        /// call GetLastError.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr
            RemoveVectoredExceptionHandler(IntPtr InstalledHandler);


        /// <summary>
        /// Attempts to set the stack guarantee
        /// </summary>
        /// <param name="StackSizeInBytes">
        /// A pointer to a ULONG variable that, on input, contains the size, in bytes, of the current stack;
        /// on output, this variable contains the size, in bytes, of the new stack reserve.
        /// </param>
        /// <returns>
        /// Returns TRUE on success.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        unsafe public static extern Boolean
            SetThreadStackGuarantee(int* StackSizeInBytes);
    }
}
