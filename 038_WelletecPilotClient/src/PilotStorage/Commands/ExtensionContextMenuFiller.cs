/*
 * Fills a storage context menu with items contributed by extensions, for the selected paths. Fill
 * first lets every IMenu<StorageContext> extension build through a plugin menu builder. It then
 * lets every IStorageContextMenu extension build through a disposable StorageMenuHost. Both steps
 * convert each path to an absolute storage path and look it up as a storage data object, keeping
 * the order of the paths list.
 */
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Utils;
using IPilotStorageInfo = Welletec.Pilot.VirtualFileSystem.IPilotStorageInfo;
using MenuBuilder = Welletec.Pilot.PluginLoader.ClientHost.Menu.PluginStorageMenuBuilder;
using StorageContext = Welletec.Pilot.SDK.StorageContext;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ExtensionContextMenuFiller : IExtensionContextMenuFiller
    {
        private readonly IExtensionsObserver _extensionsObserver;
        private readonly IPilotStorage _storage;
        private readonly IContextThreadDispatcher _dispatcher;

        public ExtensionContextMenuFiller(IExtensionsObserver extensionsObserver, IPilotStorage storage, IContextThreadDispatcher dispatcher)
        {
            _extensionsObserver = extensionsObserver;
            _storage = storage;
            _dispatcher = dispatcher;
        }

        public void Fill(IPilotStorageMenuBuilder builder, List<PathInfo> paths, IExtensionCommandController controller)
        {
            // The IMenu<StorageContext> extensions build before the IStorageContextMenu
            // extensions.
            AddExtensionItems(paths, builder, controller);
            AddExtensionItemsOld(paths, builder, controller);
        }


        private void AddExtensionItemsOld(List<PathInfo> paths, IPilotStorageMenuBuilder builder, IExtensionCommandController controller)
        {
            var extensions = _extensionsObserver.GetService<IStorageContextMenu>();

            foreach (var ext in extensions)
            {
                // The item list is rebuilt for every extension, so each extension gets its own
                // list and the storage objects are looked up again per extension.
                var items = new List<IStorageDataObject>();
                
                foreach (var path in paths)
                {
                    string absPath = PathConverter.GetAbsolutePath(path.Path, _storage);
                    var storageDataObjectProviderAdaptor = new StorageDataObjectProviderAdaptor(_storage);
                    IStorageDataObject o = storageDataObjectProviderAdaptor.GetStorageItem(absPath);
                    items.Add(o);
                }

                // The host lives only for the BuildContextMenu call and is disposed even if that
                // call throws.
                using (var host = new PluginLoader.ClientHost.StorageMenuHost(builder, controller, ext, _dispatcher))
                {
                    ext.BuildContextMenu(host, items);
                }
                
            }
        }

        private void AddExtensionItems(List<PathInfo> paths, IPilotStorageMenuBuilder builder, IExtensionCommandController controller)
        {
            // ToList takes a snapshot of the extensions before any of them builds.
            var actions = _extensionsObserver.GetService<SDK.Menu.IMenu<StorageContext>>().ToList();

            foreach (var ext in actions)
            {
                var dataObjects = new List<IStorageDataObject>();

                foreach (var path in paths)
                {
                    // Each path is converted against the storage before lookup, so the objects
                    // passed to extensions are looked up by absolute path.
                    string absPath = PathConverter.GetAbsolutePath(path.Path, _storage);
                    var storageDataObjectProviderAdaptor = new StorageDataObjectProviderAdaptor(_storage);
                    IStorageDataObject o = storageDataObjectProviderAdaptor.GetStorageItem(absPath);
                    dataObjects.Add(o);
                }

                // Each extension gets a fresh StorageContext. The same context is passed both to
                // the menu builder and to Build.
                var storageContext = new StorageContext(dataObjects);
                var menuBuilder = new MenuBuilder(builder, controller, ext, storageContext, _dispatcher);
                ext.Build(menuBuilder, storageContext);
            }
        }


    }
}
