/*
 * Carries one checked attribute, its value and the ids of objects found with that value. The ids
 * sequence is stored without copying, so a deferred query passed in stays live.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    public class ValueCheckingResult
    {
        public ValueCheckingResult(INAttribute attribute, object value, IEnumerable<Guid> objectIds)
        {
            Attribute = attribute;
            Value = value;
            ObjectIds = objectIds;
        }

        public INAttribute Attribute { get; private set; }
        public object Value { get; private set; }
        public IEnumerable<Guid> ObjectIds { get; private set; }
    }
}
