/*
 * Reads objects either one page at a time by limit and offset, with optional cancellation, or for
 * a given list of ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IObjectsAllSelectorLimit
    {
        Task<IReadOnlyList<DObject>> SelectAsync(int limit, int offset, System.Threading.CancellationToken ct = default);
        Task<IReadOnlyList<DObject>> SelectAsync(IReadOnlyList<Guid> ids);
    }
}
