/*
 * Takes a snapshot of one access entry's level, expiry and inheritance flags into get-only
 * properties.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgAccess : IAccess
    {
        public PlgAccess(IAccess access)
        {
            // A null source gives an entry with the default access level, DateTime.MinValue expiry
            // and both flags false.
            if (access == null)
                return;

            AccessLevel = access.AccessLevel;
            ValidThrough = access.ValidThrough;
            IsInheritable = access.IsInheritable;
            IsInherited = access.IsInherited;
        }

        public AccessLevel AccessLevel { get; }
        public DateTime ValidThrough { get; }
        public bool IsInheritable { get; }
        public bool IsInherited { get; }
    }
}
