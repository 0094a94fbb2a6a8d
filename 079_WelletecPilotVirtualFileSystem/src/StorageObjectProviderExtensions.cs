/*
 * Shortcuts that resolve an absolute path through the provider's callback lookup and return either
 * the object's id alone or its id and type.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public static class StorageObjectProviderExtensions
    {
        public static Guid GetStorageItemId(this IStorageObjectProvider provider, string absolutePath)
        {
            return provider.GetStorageItem(absolutePath, (obj, state, path) =>
            {
                // A path with no object yields Guid.Empty rather than null.
                if (obj == null)
                    return Guid.Empty;
                return obj.Id;
            });
        }

        public static (Guid id, INType type) GetGetStorageItemIdAndType(this IStorageObjectProvider provider, string absolutePath)
        {
            return provider.GetStorageItem(absolutePath, (obj, state, path) =>
            {
                // The default tuple gives Guid.Empty and a null type.
                if (obj == null)
                    return new ValueTuple<Guid, INType>();
                return new ValueTuple<Guid, INType>(obj.Id, obj.Type);
            });
        }
    }
}
