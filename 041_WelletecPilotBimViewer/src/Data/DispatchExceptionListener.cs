using System;
using System.Runtime.ExceptionServices;
using Welletec.Pilot.BimViewer.Controls.Tools;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// Hands an error met on any thread to the context thread, where it is thrown again with its
    /// own stack trace, so the client's usual error handling shows it.
    /// </summary>
    public class DispatchExceptionListener : IExceptionListener
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public DispatchExceptionListener(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool HandleError(Exception ex)
        {
            var error = ExceptionDispatchInfo.Capture(ex);
            _dispatcher.BeginInvoke(() => error.Throw());
            return true;
        }
    }
}
