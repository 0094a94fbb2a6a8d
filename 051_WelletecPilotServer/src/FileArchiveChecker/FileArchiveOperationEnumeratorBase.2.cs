/*
 * Walks every object in the database page by page and hands each one to ProcessObjectAsync,
 * collecting failures into HasErrors and progress into the counters; subclasses override the
 * per-object check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public abstract class FileArchiveOperationEnumeratorBase : FileArchiveOperationBase
    {
        /// <summary>
        /// Page size for loading objects.
        /// </summary>
        protected const int LIMIT = 1000;
        protected readonly bool _validateChecksum;

        protected FileArchiveOperationEnumeratorBase(string dbname,
            IDatabaseConnectionData connectionData,
            bool validateChecksum,
            IFileArchiveOperationLogger logger) : base(dbname, connectionData, logger)
        {
            _validateChecksum = validateChecksum;
        }

        protected async Task EnumerateOverDatabaseAsync(
            IServerStorageReader reader,                                
            DMetadata metadata,
            IDictionary<Guid, (Guid objectId, Guid faId)> filesMap)
        {
            CheckedCount = 0;
            // The count is read once up front; objects added during the walk raise TotalCount
            // below, so CheckedCount never exceeds it.
            var count = await reader.GetObjectsCountAsync();
            TotalCount = count;
            Stage = string.Format("Checking object -> file database references");
            int offset = 0;
            while (true)
            {
                // Paging is by offset: e.g. the third page asks for objects 2000 to 2999, and an
                // empty page ends the loop.
                var objects = (await reader.LoadObjectsAsync(LIMIT, offset,  _cts.Token)).ToList();
                if (!objects.Any())
                {
                    break;
                }

                foreach (var obj in objects)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    var ok = await ProcessObjectAsync(obj, metadata, filesMap, reader);
                    // Once an object fails, HasErrors stays true for the rest of the walk.
                    HasErrors = HasErrors || !ok;
                    CheckedCount++;
                    if (TotalCount < CheckedCount)
                    {
                        TotalCount = CheckedCount;
                    }
                }

                offset += LIMIT;
            }
        }

        /// <summary>
        /// The default accepts every object; returning false marks the run as having errors.
        /// </summary>
        protected virtual Task<bool> ProcessObjectAsync(DObject obj,
            DMetadata metadata,
            IDictionary<Guid, (Guid objectId, Guid faId)> filesMap,
            IServerStorageReader reader)
        {
            return Task.FromResult(true);
        }
    }
}
