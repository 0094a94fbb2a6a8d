/*
 * Defines the operations for collecting extension hosts from folders, resolving their parts,
 * listing loaded extensions and disposing selected ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public interface IExtensionManager
    {
        void CollectExtensionHosts(IEnumerable<string> folders, string searchPattern, Assembly importersSource = null);
        IEnumerable<T> Resolve<T>() where T : class;
        IEnumerable<ServerExtensionInfo> ListExtensions();
        void Dispose(Predicate<ServerExtensionInfo> shouldDispose);
    }
}
