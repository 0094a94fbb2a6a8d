/*
 * Declares a generic lookup that returns a sequence of services of type T.
 */
namespace Welletec.Pilot.Client.Extensions
{
    using PluginLoader.Loader;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public interface IExtensionstService
    {
        IEnumerable<T> GetService<T>();
    }
}
