/*
 * A provider that can also add extensions by id and remove them.
 */
using System;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public interface IExtensionContainer : IExtensionProvider
    {
        void AddExtension(Guid id, string directory, string searchPattern);
        void RemoveExtension(Guid id);
        void RemoveAll();
    }
}
