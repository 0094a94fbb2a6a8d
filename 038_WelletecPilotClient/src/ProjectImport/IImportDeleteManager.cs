/*
 * Import-time deletion bookkeeping: objects are filtered per level, existence is reported by Guid
 * or IObject, and deletion starts with a CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.ProjectionsRepository;

 
namespace Welletec.Pilot.Client.ProjectImport
{
    public interface IImportDeleteManager
    {
        void SetFilteredObjectsOnlyAtLevel(IEnumerable<IObject> objects, int level);
        void StartDeleteProcess(CancellationTokenSource cancellationToken);
        void Exist(Guid id);
        void Exist(IObject currentObject);
    }
}
