using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class AccessCalculator
    {
        public static bool IsForbidden(this INObject obj)
        {
            // Hidden only when all hold: TypeId 0, not the root, no access entries, no attributes,
            // not permanently deleted.
            return (obj.TypeId == 0) && obj.Id != DObject.RootId && !obj.Access.Any() && (obj.Attributes.Count == 0) && obj.StateInfo.State != ObjectState.DeletedPermanently;
        }

        public static Access GetCreatorAccess()
        {
            return new Access(AccessLevel.ViewEditAgrement, DateTime.MaxValue, false);
        }

        /// <summary>
        /// Differs from the creator grant only in the final flag; neither expires.
        /// </summary>
        public static Access GetTopSecretAccess()
        {
            return new Access(AccessLevel.ViewEditAgrement, DateTime.MaxValue, true);
        }
    }
}
