/*
 * Fetches the optional MEF export of the toolbar for the object dialog preview. After imports are
 * satisfied, it replaces that export with a CrossDomainToolbar wrapper, which GetImport then
 * returns.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class ObjectDialogPreviewImporter : IPartDefinitionImporter<IToolbar<ObjectDialogPreviewContext>>
    {
        [Import(typeof(IToolbar<ObjectDialogPreviewContext>), AllowDefault = true)]
        private IToolbar<ObjectDialogPreviewContext> _toolbar;

        public IToolbar<ObjectDialogPreviewContext> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// The null check lets an absent toolbar reach callers as null instead of an empty wrapper.
        /// GetImport called before this method returns the raw export.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
                _toolbar = new CrossDomainToolbar<ObjectDialogPreviewContext>(_toolbar);
        }
    }
}
