/*
 * GetService returns a sequence, so one service type may have several implementations.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface IExtensionsService
    {
        IEnumerable<T> GetService<T>();
        event EventHandler Changed;
    }
}
