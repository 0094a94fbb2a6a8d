/*
 * Adapts a storage object provider for extensions. Both path queries pass straight through.
 * GetStorageItem asks the provider for the item at an absolute path as a PluginStorageDataObject,
 * using DataObjects.Create as the factory.
 */
using System;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.Extensions
{
    class StorageDataObjectProviderAdaptor : IStorageDataObjectProvider
    {
        private readonly IStorageObjectProvider _provider;

        public StorageDataObjectProviderAdaptor(IStorageObjectProvider provider)
        {
            _provider = provider;
        }

        public string GetStoragePath()
        {
            return _provider.GetStoragePath();
        }

        public string GetStoragePath(Guid objId)
        {
            return _provider.GetStoragePath(objId);
        }

        public IStorageDataObject GetStorageItem(string absolutePath)
        {
            // The provider's generic lookup is fixed here to the plugin data object type.
            return _provider.GetStorageItem<PluginStorageDataObject>(absolutePath, DataObjects.Create);
        }
    }
}
