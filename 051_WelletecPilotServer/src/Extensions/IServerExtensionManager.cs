/*
 * Resolves extensions by reference type T, lists extension info, receives metadata-change
 * notifications as a listener, and is disposable.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Extensions
{
    public interface IServerExtensionManager : IMetadataChangedListener, IDisposable
    {
        IEnumerable<T> Resolve<T>()
            where T: class;

        IEnumerable<ServerExtensionInfo> ListExtensions();
    }
}
