/*
 * Fetches the optional MEF export of the document files toolbar and wraps it in CrossDomainToolbar
 * before GetImport hands it out.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class DocumentFilesToolbarImporter : IPartDefinitionImporter<IToolbar<DocumentFilesContext>>
    {
        [Import(typeof(IToolbar<DocumentFilesContext>), AllowDefault = true)]
        private IToolbar<DocumentFilesContext> _toolbar;

        public IToolbar<DocumentFilesContext> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// Wrapping happens only for a non-null export, so an absent toolbar reaches callers as
        /// null. Calls made before this point see the unwrapped toolbar.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
                _toolbar = new CrossDomainToolbar<DocumentFilesContext>(_toolbar);
        }
    }
}
