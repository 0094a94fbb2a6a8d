/*
 * Plugin loader whose assembly-resolve handler defers to ExtensionAssemblyResolver, passing the
 * plugin folder.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Reflection;
    using Welletec.Pilot.Common.Extensions;

    public class SingleDomainPluginLoader : PluginLoaderBase
    {
        public SingleDomainPluginLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // _directory is null until LoadPlugin sets it, so requests that arrive earlier pass
            // null.
            return ExtensionAssemblyResolver.Resolve(_directory, args);
        }
    }
}
