/*
 * Reports an exception by rethrowing it on the WPF dispatcher, wrapped in
 * TargetInvocationException, when an application exists, and otherwise logs it through log4net.
 */
using System;
using System.Reflection;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    public class ExceptionInvoker : IExceptionListener
    {
        public bool HandleError(Exception ex)
        { 
            Application application = Application.Current;
            if (application != null)
                application.Dispatcher.RunAsync(() => { throw new TargetInvocationException(ex); });
            else
                log4net.LogManager.GetLogger(typeof(ExceptionInvoker)).Error(ex);
            // Returns true in both branches.
            return true;
        }
    }
}
