/*
 * Reports an error given either as an exception or as a plain message.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    public interface IExceptionListenerWrapper
    {
        void ReportException(Exception ex);
        void ReportException(string message);
    }
}
