/*
 * Receives an exception and returns whether the listener handled it.
 */
using System;

namespace Welletec.Pilot.Common
{
    public interface IExceptionListener
    {
        bool HandleError(Exception ex);
    }
}
