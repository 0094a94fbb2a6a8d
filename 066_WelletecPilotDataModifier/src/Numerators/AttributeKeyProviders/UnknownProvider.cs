using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataModifier.Numerators.AttributeKeyProviders
{
    /// <summary>
    /// The last provider of an aggregator: every keyword the others left gets the given value
    /// (null: the keyword stays without a value).
    /// </summary>
    public class UnknownProvider : INumeratorKeywordProvider<object>
    {
        private readonly string _value;

        public UnknownProvider(string value)
        {
            _value = value;
        }

        public object GetValue(object obj, string keyword, string format, int depth = 0)
        {
            return _value;
        }

        public IEnumerable<object> GetValues(object obj, string keyword, string format, int depth = 0)
        {
            return new[] { GetValue(obj, keyword, format, depth) };
        }
    }
}
