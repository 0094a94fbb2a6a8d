/*
 * Fetches the optional MEF export of the storage context menu and replaces it with a
 * CrossDomainStorageContextMenu wrapper for GetImport.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class StorageContextMenuImporter : IPartDefinitionImporter<IStorageContextMenu>
    {
        [Import(typeof(IStorageContextMenu), AllowDefault = true)]
        private IStorageContextMenu _storageContextMenu;

        public IStorageContextMenu GetImport()
        {
            return _storageContextMenu;
        }

        /// <summary>
        /// A missing export passes through as null. Any earlier GetImport call returns the
        /// unwrapped menu.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_storageContextMenu != null)
                _storageContextMenu = new CrossDomainStorageContextMenu(_storageContextMenu);
        }
    }
}
