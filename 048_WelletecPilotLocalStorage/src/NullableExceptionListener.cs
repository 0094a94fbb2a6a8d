/*
 * Forwards exception handling to an optional Listener; with none set, HandleError returns true as
 * if the error had been handled.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableExceptionListener : IExceptionListener
    {
        #region Implementation of IExceptionListener

        public IExceptionListener Listener { get; set; }

        public bool HandleError(Exception ex)
        {
            return Listener?.HandleError(ex) ?? true;
        }

        #endregion
    }
}
