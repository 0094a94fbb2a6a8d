/*
 * Passes a delegate that rethrows the given exception to the current WPF application dispatcher
 * through RunSync at normal priority, then returns true.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    public class ExceptionListener : IExceptionListener
    {
        public bool HandleError(Exception ex)
        {
            Application.Current.Dispatcher.RunSync(() =>
            {
                throw ex;
            }, DispatcherPriority.Normal);

            return true;
        }
    }
}
