/*
 * Returns a sequence of services of type T and exposes a Changed event.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public interface IExtensionsService
    {
        IEnumerable<T> GetService<T>();
        event EventHandler Changed;
    }
}
