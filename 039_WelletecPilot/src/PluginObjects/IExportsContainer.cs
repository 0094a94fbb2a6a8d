/*
 * Container contract for resolving services by type and registering instances; it is disposable.
 */
using System;

namespace Welletec.Pilot.PluginObjects
{
    public interface IExportsContainer : IDisposable
    {
        object Resolve(Type t);
        void Register<T>(T service);
    }
}
