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

        /// <summary>
        /// The form of an object sent to a person without view access: only its place in the tree
        /// (id, parent, children and last change) is kept, so that the person can still reach
        /// children open to them. Type, attributes, files, access and the rest stay empty, so the
        /// result is IsForbidden.
        /// </summary>
        public static DObject ToForbidden(this DObject obj)
        {
            var forbidden = new DObject
            {
                Id = obj.Id,
                ParentId = obj.ParentId,
                LastChange = obj.LastChange
            };
            forbidden.Children.AddRange(obj.Children);
            return forbidden;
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
