/*
 * Disposes an object, tolerating a null receiver and logging any failure with the component name
 * instead of rethrowing.
 */
using System;

namespace Welletec.Pilot.Server.Utils;

internal static class DisposableExtensions
{
    public static void DisposeLogged(this IDisposable disposable, log4net.ILog logger, string component)
    {
        try
        {
            if (disposable != null)
                disposable.Dispose();
        }
        catch(Exception ex)
        {
            logger.Error($"Failed to dispose {component}", ex);
        }
    }
}
