/*
 * Contract for collecting extension hosts from folders, resolving exports of a reference type
 * across all hosts, and describing the loaded extensions.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IExtensionManager
    {
        void CollectExtensionHosts(IEnumerable<string> folders, string searchPattern);
        IEnumerable<T> Resolve<T>()
            where T : class;

        IEnumerable<ServerExtensionInfo> ListExtensions();
    }
}
