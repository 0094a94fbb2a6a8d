/*
 * Holds the optional IFileHandler import, which is null when nothing is exported, and
 * OnImportsSatisfied replaces a present one with a CrossDomainFileHandler that wraps it.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class FileHandlerImporter : IPartDefinitionImporter<IFileHandler>
    {
        [Import(typeof(IFileHandler), AllowDefault = true)]
        private IFileHandler _fileHandler;

        public IFileHandler GetImport()
        {
            return _fileHandler;
        }

        public void OnImportsSatisfied()
        {
            // This step is skipped when nothing was imported, so GetImport keeps returning null.
            if (_fileHandler != null)
            {
                _fileHandler = new CrossDomainFileHandler(_fileHandler);
            }
        }
    }
}
