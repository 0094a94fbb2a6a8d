/*
 * A growable typed queue of property values. AddRange appends at the end, and Consume removes the
 * oldest n values and returns them as an array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    class ValueBuffer<T> : IValueBuffer
    {
        List<T> _value = new List<T>();
        public void AddRange(T[] xs) => _value.AddRange(xs);
        public int Count => _value.Count;
        public System.Array Consume(int n)
        {
            // n must lie in 1..Count. With Count 10, Consume(4) returns the first four values and
            // keeps six, while Consume(10) returns all ten and empties the buffer.
            if (n < 1 || n > _value.Count) throw new System.ArgumentOutOfRangeException(nameof(n));
            T[] result;
            if (n == _value.Count)
            {
                result = _value.ToArray();
                _value.Clear();
            }
            else
            {
                result = _value.Take(n).ToArray();
                _value = _value.Skip(n).ToList();
            }
            return result;
        }
    }
}
