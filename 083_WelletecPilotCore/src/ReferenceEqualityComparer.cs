/*
 * Compares by object identity. On a class-constrained type parameter, == is reference equality,
 * and RuntimeHelpers.GetHashCode ignores any overridden GetHashCode.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.Core
{
    public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    where T : class
    {
        public bool Equals(T x, T y)
        {
            return x == y;
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
