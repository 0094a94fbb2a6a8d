/*
 * Extends IExtensionProvider with adding an extension by Guid and directory, removal by Guid or
 * all at once, and listing service types per extension.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionContainer : IExtensionProvider
    {
        void AddExtension(Guid id, string directory);
        void RemoveExtension(Guid id);
        IEnumerable<Type> GetAvailableServices(Guid id);
        void RemoveAll();
    }
}
