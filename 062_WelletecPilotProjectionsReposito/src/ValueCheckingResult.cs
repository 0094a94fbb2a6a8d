/*
 * Holds an attribute, a value and a sequence of object ids, all set once by the constructor.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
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
        /// <summary>
        /// The sequence is stored as passed, so a lazy sequence is re-evaluated each time it is
        /// read.
        /// </summary>
        public IEnumerable<Guid> ObjectIds { get; private set; }
    }
}
