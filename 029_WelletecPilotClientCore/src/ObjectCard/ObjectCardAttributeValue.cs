using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// The value an object card holds for one attribute: the value itself and, for a reference
    /// attribute, the objects it points at and whether links to them are to be created.
    /// </summary>
    public class ObjectCardAttributeValue
    {
        public ObjectCardAttributeValue(DValue dValue, bool isCreateLink, IEnumerable<Guid> targetIds)
        {
            DValue = dValue;
            IsCreateLink = isCreateLink;
            TargetIds = targetIds;
        }

        public DValue DValue { get; }

        public bool IsCreateLink { get; }

        public IEnumerable<Guid> TargetIds { get; }
    }
}
