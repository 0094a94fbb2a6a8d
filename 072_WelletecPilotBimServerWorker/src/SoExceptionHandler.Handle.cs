using System;

namespace Welletec.Pilot.BimServer.Worker
{
    /// <summary>
    /// The rest of SoExceptionHandler (Windows): the action runs with a stack reserve kept for the
    /// handler and the vectored handler installed first in the chain, which turns a stack overflow
    /// of native code into an exception the caller can catch; the handler is removed afterwards.
    /// </summary>
    public partial class SoExceptionHandler
    {
        private const int StackGuaranteeBytes = 64 * 1024;

        public unsafe T HandleSo<T>(Func<T> action)
        {
            var guarantee = StackGuaranteeBytes;
            Kernel32.SetThreadStackGuarantee(&guarantee);
            var handle = Kernel32.AddVectoredExceptionHandler(1, HandlerDelegate);
            try
            {
                return action();
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    Kernel32.RemoveVectoredExceptionHandler(handle);
            }
        }
    }
}
