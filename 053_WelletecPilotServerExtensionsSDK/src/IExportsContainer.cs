/*
 * Lookup and registration of services by type, disposable together with its contents.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IExportsContainer : IDisposable
    {
        object Resolve(Type t);
        void Register<T>(T service);
    }
}
