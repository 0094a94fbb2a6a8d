using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Numerators
{
    public class AttributeKeywordProvider : INumeratorKeywordProvider<INObject>
    {
        public object GetValue(INObject obj, string keyword, string format, int depth = 0)
        {
            // A missing attribute gives null rather than an exception. The raw value is returned;
            // the formatter applies format.
            return obj.Attributes.TryGetValue(keyword, out var value) ? value.Value : null;
        }

        public IEnumerable<object> GetValues(INObject obj, string keyword, string format, int depth = 0)
        {
            // Always a single element, null when the attribute is missing.
            return new object[] { GetValue(obj, keyword, format, depth) };
        }
    }
}
