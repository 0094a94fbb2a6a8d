/*
 * Declares a factory that produces an ExtensionHost from a directory, an exports container and an
 * extension id.
 */
using System;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginObjects;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public interface IExtensionHostFactory
    {
        ExtensionHost GetExtensionHost(string directory, IExportsContainer exportsContainer, Guid extensionId);
    }
}
