/*
 * Reports an exception by first raising ErrorOccurred to its subscribers, then rethrowing it
 * inside a delegate passed to RunSync on the current WPF application's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore
{
    public class ExceptionInvoker : IExceptionListener
    {
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccurred;

        public void HandleError(Exception ex)
        {
            // With no subscribers, notification is skipped but the rethrow below still runs.
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new ErrorOccuredEventArgs(ex));
            }
            Application.Current.Dispatcher.RunSync(() =>
            {
                throw ex;
            }, DispatcherPriority.Normal);
        }
    }
}
