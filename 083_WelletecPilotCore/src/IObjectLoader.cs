/*
 * Declares loading of objects by id, synchronously or asynchronously, either as stored or together
 * with a dictionary of changes keyed by Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IObjectLoader
    {
        INObject GetActualObject(Guid id, IDictionary<Guid, INChange> changes);

        INObject LoadObject(Guid id);

        Task<INObject> GetActualObjectAsync(Guid id, IDictionary<Guid, INChange> changes);

        Task<INObject> LoadObjectAsync(Guid id);
    }
}
