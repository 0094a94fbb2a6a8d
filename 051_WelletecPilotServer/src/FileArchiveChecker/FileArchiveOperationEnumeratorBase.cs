/*
 * Pages through every object in the database in batches of LIMIT and passes each one to an
 * overridable hook. Any false result from the hook sets HasErrors for the rest of the run.
 * Cancellation is checked before each object.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
  public abstract class FileArchiveOperationEnumeratorBase : FileArchiveOperationBase
  {
    protected const int LIMIT = 1000;
    protected readonly bool _validateChecksum;

    protected FileArchiveOperationEnumeratorBase(string dbname,
        IDatabaseConnectionData connectionData,
        bool validateChecksum,
        IFileArchiveOperationLogger logger)
        : base(dbname, connectionData, logger)
    {
      _validateChecksum = validateChecksum;
    }

    protected async Task EnumerateOverDatabaseAsync(IServerStorageReader reader, DMetadata metadata, IDictionary<Guid, (Guid objectId, Guid attributeId)> filesMap)
    {
      CheckedCount = 0;
      TotalCount = await reader.GetObjectsCountAsync();
      Stage = "Checking object -> file database references";

      var offset = 0;
      while (true)
      {
        // Paging uses offset and limit; the loop ends at the first empty page.
        var objs = (await reader.LoadObjectsAsync(LIMIT, offset, _cts.Token)).ToList();
        if (!objs.Any())
        {
          break;
        }

        foreach (var obj in objs)
        {
          _cts.Token.ThrowIfCancellationRequested();
          var checkObjectResult = await ProcessObjectAsync(obj, metadata, filesMap, reader);
          // The flag is never cleared here, so one failing object marks the whole run.
          HasErrors = HasErrors || !checkObjectResult;

          CheckedCount++;
          // The count read at the start can fall behind if objects are added during the run, so
          // TotalCount is raised to keep progress at or below 100%.
          if (TotalCount < CheckedCount)
            TotalCount = CheckedCount;
        }

        offset += LIMIT;
      }
    }

    /// <summary>
    /// The default accepts every object; subclasses override this hook to do the actual checking.
    /// </summary>
    protected virtual Task<bool> ProcessObjectAsync(DObject obj, DMetadata metadata, IDictionary<Guid, (Guid objectId, Guid attributeId)> filesMap, IServerStorageReader reader)
    {
      //hook
      return Task.FromResult(true);
    }
  }
}
