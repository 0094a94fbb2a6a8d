using System;
using System.Collections.Generic;
using System.Text;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Names of the object index fields and the form of their terms. Changing a name breaks searches
    /// in an index built with the old name; ObjectsFieldsCache holds the same names.
    /// </summary>
    public static class FieldNames
    {
        public const string ID = "DObject.Id";
        public const string PARENT_ID = "DObject.ParentId";
        public const string CONTEXT = "DObject.Context";
        public const string STATE_ID = "DObject.StateId";
        public const string TYPE_ID = "DObject.TypeId";
        public const string CREATOR_ID = "DObject.CreatorId";
        public const string MODIFIED_BY = "DObject.ModifiedBy";
        public const string STATE = "DObject.State.State";
        public const string STATE_PERSON_ID = "DObject.State.PersonId";
        public const string STATE_POSITION_ID = "DObject.State.PositionId";
        public const string LEVEL = "DObject.Level";
        public const string IS_SECRET = "DObject.IsSecret";
        public const string SIGN_AWAITING_POSITIONS = "DObject.SignAwaitingPositions";
        public const string SIGNED_POSITIONS = "DObject.SignedPositions";
        public const string ALL_TEXT = "DObject.AllText";
        /// <summary>
        /// Spelled "Dobject", like SnapshotsCreated; the clients search it under this name.
        /// </summary>
        public const string SNAPSHOTS_REASON = "Dobject.SnapshotsReason";
        public const string ACCESS_DATA = "DObject.AccessData";
        public const string ACCESS_ANCESTORS = "DObject.AccessAncestors";

        /// <summary>
        /// Fields whose terms are object or state ids written as GuidTerm.
        /// </summary>
        private static readonly HashSet<string> GuidTermFields = new HashSet<string>
        {
            ID, PARENT_ID, CONTEXT, STATE_ID
        };

        /// <summary>
        /// Int32 fields indexed with a precision step of Int32.MaxValue (full-precision term only).
        /// </summary>
        private static readonly HashSet<string> ExactNumericFields = new HashSet<string>
        {
            TYPE_ID, CREATOR_ID, MODIFIED_BY, STATE, STATE_PERSON_ID, STATE_POSITION_ID, LEVEL, IS_SECRET,
            SIGN_AWAITING_POSITIONS, SIGNED_POSITIONS
        };

        public static bool IsGuidTermField(string field)
        {
            return field != null && GuidTermFields.Contains(field);
        }

        public static bool IsExactNumeric(string field)
        {
            return field != null && ExactNumericFields.Contains(field);
        }

        /// <summary>
        /// The indexed term of an id: the lower-case "D" form, e.g.
        /// "0f8fad5b-d9cb-469f-a165-70867728950e", whatever form the query text used.
        /// </summary>
        public static string GuidTerm(Guid id)
        {
            return id.ToString("D");
        }

        /// <summary>
        /// The UTF-8 bytes of GuidTerm, as the term dictionary holds them.
        /// </summary>
        public static byte[] GuidTermBytes(Guid id)
        {
            return Encoding.UTF8.GetBytes(GuidTerm(id));
        }
    }
}
