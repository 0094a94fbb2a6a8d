/*
 * Covariant contract reading items of T a page at a time by limit and offset.
 */
using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public interface IDataSelectorLimit<out T>
    {
        IEnumerable<T> Select(int limit, int offset, CancellationToken ct);
    }
}
