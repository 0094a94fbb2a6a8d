/*
 * Mirrors the Win32 exception structures and supplies a vectored exception callback that singles
 * out one exception code. Handler lets every other exception continue the search. For code
 * 0xC00000FD, it overwrites the code with Err and returns EXECUTE_HANDLER. HandleSo wraps the
 * action as a function returning null for the generic overload.
 */
using System;
using Welletec.Pilot.BimServer.Process;

namespace Welletec.Pilot.BimServer.Worker
{
    public struct EXCEPTION_POINTERS
    {
        public unsafe EXCEPTION_RECORD* ExceptionRecord;
        public IntPtr Context;
    }

    public unsafe struct EXCEPTION_RECORD
    {
        public uint ExceptionCode;
        public uint ExceptionFlags;
        public EXCEPTION_RECORD* ExceptionRecord;
        public IntPtr ExceptionAddress;
        public uint NumberParameters;
        public IntPtr* ExceptionInformation;
    }

    public delegate VEH PVECTORED_EXCEPTION_HANDLER(ref EXCEPTION_POINTERS exceptionPointers);

    public enum VEH : long
    {
        EXCEPTION_CONTINUE_SEARCH = 0,
        EXCEPTION_EXECUTE_HANDLER = 1,
        EXCEPTION_CONTINUE_EXECUTION = -1,
    }

    public partial class SoExceptionHandler : ISoExceptionHandler
    {
        private const uint ExceptionStackOverflow = 0xC00000FD;
        private const uint Err = 0xF00000FD;

        /// <summary>
        /// A delegate handed to native code must stay reachable while it is registered, and this
        /// field keeps it alive as long as the handler object.
        /// </summary>
        private readonly PVECTORED_EXCEPTION_HANDLER HandlerDelegate = Handler;

        public void HandleSo(Action action)
        {
            HandleSo<object>(() =>
            {
                action();
                return null;
            });
        }

        private static unsafe VEH Handler(ref EXCEPTION_POINTERS exceptionPointers)
        {
            // Without a record there is no code to test, so the exception passes to the next
            // handler.
            if (exceptionPointers.ExceptionRecord == null)
            {
                return VEH.EXCEPTION_CONTINUE_SEARCH;
            }

            var e = exceptionPointers.ExceptionRecord;
            if (e->ExceptionCode != ExceptionStackOverflow)
            {
                return VEH.EXCEPTION_CONTINUE_SEARCH;
            }

            // The native record is changed in place, so any code that reads it afterwards sees
            // Err.
            e->ExceptionCode = Err;
            return VEH.EXCEPTION_EXECUTE_HANDLER;
        }
    }
}
