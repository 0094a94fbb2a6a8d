/*
 * Fetches the optional MEF export of the object context menu and wraps it in
 * CrossDomainObjectContextMenu for GetImport to hand out.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class ObjectContextMenuImporter : IPartDefinitionImporter<IObjectContextMenu>
    {
        [Import(typeof(IObjectContextMenu), AllowDefault = true)]
        private IObjectContextMenu _objectContextMenu;

        public IObjectContextMenu GetImport()
        {
            return _objectContextMenu;
        }

        /// <summary>
        /// A null export is passed through unchanged. Until this runs, GetImport returns the
        /// unwrapped menu.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_objectContextMenu != null)
                _objectContextMenu = new CrossDomainObjectContextMenu(_objectContextMenu);
        }
    }
}
