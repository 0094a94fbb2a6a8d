/*
 * Loads one object or a batch of objects by id asynchronously, returning Tasks of IObject.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public interface IAsyncObjectLoader
    {
        Task<IObject> LoadAsync(Guid idToLoad);
        Task<IEnumerable<IObject>> LoadAsync(IEnumerable<Guid> idsToLoad);
    }
}
