/*
 * Overloads of DeletePermanently that accept an IFileStorage. On every call they wrap it in a new
 * FileStorageProvider and forward to the provider-taking method of IModifier or IModifierBase. The
 * two-id form also passes the parent id through unchanged.
 */
using System;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class ObjectModifierExtensions
    {
        public static void DeletePermanently(this IModifier modifier, Guid id, Guid parentId, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            modifier.DeletePermanently(id, parentId, provider);
        }

        public static void DeletePermanently(this IModifier modifier, Guid id, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            modifier.DeletePermanently(id, provider);
        }

        public static void DeletePermanently(this IModifierBase modifier, Guid id, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            modifier.DeletePermanently(id, provider);
        }
    }
}
