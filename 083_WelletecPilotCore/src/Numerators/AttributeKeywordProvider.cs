using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Numerators
{
    public class AttributeKeywordProvider : INumeratorKeywordProvider<INObject>
    {
        public object GetValue(INObject obj, string keyword)
        {
            // A missing attribute gives null rather than an exception.
            return obj.Attributes.TryGetValue(keyword, out var value) ? value.Value : null;
        }

        public IEnumerable<object> GetValues(INObject obj, string keyword)
        {
            // Always a single element, null when the attribute is missing.
            return new object[] { GetValue(obj, keyword) };
        }
    }
}
