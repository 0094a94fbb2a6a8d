using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public static class AttributeValuesExtensions
    {
        /// <summary>
        /// The user state id held by a state attribute. A null dictionary, a missing attribute or a
        /// value without a Guid gives SystemStates.NONE_STATE_ID.
        /// </summary>
        public static Guid GetStateValue(this IReadOnlyDictionary<string, DValue> attributes, string attributeName)
        {
            if (attributes == null || attributeName == null)
                return SystemStates.NONE_STATE_ID;
            if (!attributes.TryGetValue(attributeName, out var value) || value == null)
                return SystemStates.NONE_STATE_ID;

            return value.GuidValue ?? SystemStates.NONE_STATE_ID;
        }
    }
}
