/*
 * Holds the optional IAutoimportHandler import, and OnImportsSatisfied replaces a present one with
 * a CrossDomainAutoimportHandler that wraps it.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class AutoimportHandlerImporter : IPartDefinitionImporter<IAutoimportHandler>
    {
        /// <summary>
        /// AllowDefault lets composition succeed when nothing is exported, which leaves the field
        /// null, so GetImport then returns null.
        /// </summary>
        [Import(typeof(IAutoimportHandler), AllowDefault = true)]
        private IAutoimportHandler _autoimportHandler;

        public IAutoimportHandler GetImport()
        {
            return _autoimportHandler;
        }

        public void OnImportsSatisfied()
        {
            if (_autoimportHandler != null)
            {
                _autoimportHandler = new CrossDomainAutoimportHandler(_autoimportHandler);
            }
        }
    }
}
