/*
 * Error listener that gives the application dispatcher, through RunAsync, a delegate throwing a
 * new Exception that wraps the error, and always reports the error as handled.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class ExceptionInvoker : IExceptionListener
    {
        public bool HandleError(Exception ex)
        {
            Application.Current.Dispatcher.RunAsync(() =>
            {
                throw new Exception(ex.Message, ex);
            });
            return true;

        }

    }
}
