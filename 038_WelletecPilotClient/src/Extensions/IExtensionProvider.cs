/*
 * Resolves services of a requested type as a sequence and exposes a Changed event.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionProvider
    {
        IEnumerable<TService> Resolve<TService>();
        event EventHandler Changed;
    }
}
