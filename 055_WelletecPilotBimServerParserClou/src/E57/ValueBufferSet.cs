/*
 * Holds one buffer per point property, so values that arrive per property in uneven amounts can be
 * cut into aligned batches of equal length.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    class ValueBufferSet
    {
        readonly Dictionary<PointPropertySemantics, IValueBuffer> _data = new Dictionary<PointPropertySemantics, IValueBuffer>();

        public ValueBufferSet(IEnumerable<PointPropertySemantics> keys) { foreach (var k in keys) _data[k] = Utils.ValueBuffer(k); }
        public void Append<T>(PointPropertySemantics sem, T[] xs)
        {
            ((ValueBuffer<T>)_data[sem]).AddRange(xs);
        }
        /// <summary>
        /// CountMin is the largest batch every buffer can supply. Both CountMin and CountMax throw
        /// InvalidOperationException when the set was built with no keys.
        /// </summary>
        public int CountMin { get { return _data.Min(kv => kv.Value.Count); } }
        public int CountMax { get { return _data.Max(kv => kv.Value.Count); } }
        /// <summary>
        /// Takes n values from every buffer. n must not exceed CountMin, or the first buffer that
        /// is too short throws ArgumentOutOfRangeException.
        /// </summary>
        public ImmutableDictionary<PointPropertySemantics, System.Array> Consume(int n) => _data.ToImmutableDictionary(kv => kv.Key, kv => kv.Value.Consume(n));
    }
}
