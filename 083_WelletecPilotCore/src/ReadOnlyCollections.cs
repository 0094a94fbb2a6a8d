/*
 * Declares covariant read-only interfaces exposing only enumeration, Count and, for lists, indexed
 * reads.
 */
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface IReadOnlyCollection<out T> : IEnumerable<T>
    {
        int Count { get; }
    }

    public interface IReadOnlyList<out T> : IReadOnlyCollection<T>
    {
        T this[int index] { get; }
    }
}
