/*
 * Extensions that open a writer from the storage pool for a single write and forward one object,
 * organisation unit, changeset, metadata record or person to it.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal static class ServerStoragePoolDDataExtensions
    {
        /// <summary>
        /// Wraps the object in a change with no previous state, so hooks see it as having no old
        /// version. The previous last change is 0, as for a newly created object.
        /// </summary>
        public static async Task UpdateObjectAsync(this IServerStoragePool storagePool, DObject obj)
        {
            // Each call borrows a writer through UseWriterAsync only for the duration of this one
            // update.
            await storagePool.UseWriterAsync(async writer =>
            {
                await writer.UpdateObjectAsync(new DChange { Old = null, New = obj }, 0);
            });
        }

        /// <summary>
        /// Same wrapping as the pool version, but it writes through a storage the caller already
        /// holds, so no writer is opened here.
        /// </summary>
        public static async Task UpdateObjectAsync(this IServerStorage storage, DObject obj)
        {
            await storage.UpdateObjectAsync(new DChange { Old = null, New = obj }, 0);
        }

        public static async Task UpdateOrganisationUnit(this IServerStoragePool storagePool, DOrganisationUnit orgUnit)
        {
            await storagePool.UseWriterAsync(async writer =>
            {
                await writer.UpdateOrganisationUnitAsync(orgUnit);
            });
        }

        public static async Task AddChangeset(this IServerStoragePool storagePool, DChangeset changeset)
        {
            await storagePool.UseWriterAsync(async writer =>
            {
                // An empty list of (change, last change) pairs is passed, so the changeset is
                // stored with no object changes alongside it.
                await writer.UpdateChangesetAsync(changeset, new List<(DChange change, long lastChange)>());
            });
        }

        public static async Task UpdateMetadataAsync(this IServerStoragePool storagePool, DMetadata metadata)
        {
            await storagePool.UseWriterAsync(async writer =>
            {
                await writer.UpdateMetadataAsync(metadata);
            });
        }

        /// <summary>
        /// The hash is handed to the writer unchanged along with the person record.
        /// </summary>
        public static async Task UpdatePersonAsync(this IServerStoragePool storagePool, DPerson person, string hash)
        {
            await storagePool.UseWriterAsync(async writer =>
            {
                await writer.UpdatePersonAsync(person, hash);
            });
        }
    }
}
