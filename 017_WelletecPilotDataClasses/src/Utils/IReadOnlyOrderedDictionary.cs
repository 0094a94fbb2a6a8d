using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses.Utils
{
    /// <summary>
    /// Read-only dictionary that enumerates its entries, keys and values in insertion order.
    /// </summary>
    public interface IReadOnlyOrderedDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
    }
}
