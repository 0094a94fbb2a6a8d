/*
 * Supplies card controls either for a new object, typed and placed under a parent with initial
 * values, or for an existing object, optionally read-only.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.ObjectCard
{
    public interface IObjectCardControlProvider
    {
        ObjectCardControl GetObjectCardControl(Guid newObjectId, IType newObjectType, Guid parentObjectId, IDictionary<string, object> initAttributes);
        ObjectCardControl GetObjectCardControl(Guid objectId, bool isReadonly);
    }
}
