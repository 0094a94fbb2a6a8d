/*
 * Receives the current instances of one service type after extensions change.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public interface IExtensionObserverNotifier
    {
        void Notify<T>(IEnumerable<T> services);
    }
}
