using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.ObjectCard
{
    /// <summary>
    /// A card attribute's value and, for a reference attribute, the objects it points to.
    /// </summary>
    public class ObjectCardValue
    {
        public ObjectCardValue(object value, IList<Guid> targetIds)
        {
            Value = value;
            TargetIds = targetIds;
        }

        public object Value { get; }
        public IList<Guid> TargetIds { get; }
    }
}
