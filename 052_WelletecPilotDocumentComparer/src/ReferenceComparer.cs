/*
 * Equality comparer that treats two objects as equal only when they are the same instance, hashing
 * by identity so that any overridden Equals or GetHashCode is ignored.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer
{
    class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
}
