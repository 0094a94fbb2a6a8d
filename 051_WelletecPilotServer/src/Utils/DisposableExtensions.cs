/*
 * Disposes an object, doing nothing for null, and logs any exception under the given component
 * name instead of letting it propagate.
 */
using System;
using log4net;

namespace Welletec.Pilot.Server.Utils;

internal static class DisposableExtensions
{
    public static void DisposeLogged(this IDisposable disposable, ILog logger, string component)
    {
        try
        {
            disposable?.Dispose();
        }
        catch (Exception ex)
        {
            logger.Error($"Failed to dispose {component}", ex);
        }
    }
}
