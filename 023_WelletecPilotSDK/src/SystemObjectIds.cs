using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Ids of the objects every database has.
    /// </summary>
    public static class SystemObjectIds
    {
        public static readonly Guid RootObjectId = DObject.RootId;
    }
}
