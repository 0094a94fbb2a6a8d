/*
 * Declares a type-keyed service lookup that returns a sequence, plus a Changed event.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IExtensionsService
    {
        IEnumerable<T> GetService<T>();
        event EventHandler Changed;
    }
}
