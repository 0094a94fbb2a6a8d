/*
 * Contract for a disposable container that registers service instances and resolves them by
 * runtime Type.
 */
namespace Welletec.Pilot.Common.Extensions
{
    using System;
    using Welletec.Pilot.DataClasses;

    public interface IExportsContainer : IDisposable
    {
        object Resolve(Type t);
        void Register<T>(T service);
    }
}
