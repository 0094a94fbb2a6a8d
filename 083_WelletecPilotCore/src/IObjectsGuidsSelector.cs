/*
 * Disposable contract that asynchronously returns a read-only list of Guids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core
{
    public interface IObjectsGuidsSelector: IDisposable
    {
        Task<IReadOnlyList<Guid>> SelectAsync();
    }
}
