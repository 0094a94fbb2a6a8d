/*
 * Catalogue of built-in object search fields. Each static property returns a new ClientCore field
 * around a new SDK field bound to a fixed index field name, so repeated access builds independent
 * instances with no shared state. QueryBuilderFactory uses ObjectState to seed object queries, and
 * callers combine the others into terms for Must, MustNot and their any-of forms.
 */
using System;
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search
{
    public class ObjectFields
    {
        /// <summary>
        /// Every comparer passed in this class is FieldComparerType.Default; in this document only
        /// AttributeFields.OrgUnit picks another.
        /// </summary>
        public static GuidField Id => new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.Id", FieldComparerType.Default));

        public static GuidField ParentId => new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.ParentId", FieldComparerType.Default));

        public static Int32Field TypeId => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.TypeId", FieldComparerType.Default));

        public static Int32Field CreatorId => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.CreatorId", FieldComparerType.Default));

        public static DateTimeField CreatedDate => new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DObject.Created"));

        public static Int32Field ModifiedBy => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.ModifiedBy", FieldComparerType.Default));

        public static DateTimeField ModifiedDate => new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DObject.ModifiedDate"));

        public static DateTimeField StateDate => new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DObject.State.Date"));

        /// <summary>
        /// Uses the Int32-backed bool wrapper, whereas AttributeFields.Bool uses the Int64 one;
        /// callers see BoolField either way.
        /// </summary>
        public static BoolField IsSecret => new BoolAsInt32Field(new Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field("DObject.IsSecret"));

        /// <summary>
        /// Int32-backed enum field over ObjectState; CreateObjectQueryBuilder calls BeAnyOf on it
        /// to limit results to the given states.
        /// </summary>
        public static EnumField<ObjectState> ObjectState => new EnumAsInt32Field<ObjectState>(new Welletec.Pilot.SDK.Search.Fields.EnumAsInt32Field<ObjectState>("DObject.State.State"));

        public static Int32Field StateChangedPersonId => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.State.PersonId", FieldComparerType.Default));

        public static Int32Field StateChangedPositionId => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.State.PositionId", FieldComparerType.Default));

        /// <summary>
        /// Returns EmptyBoolField, so Be or Exists yields EmptySearchTerm;
        /// Must(IsInRecycleBin.Be(true)) therefore adds nothing to the query.
        /// </summary>
        [Obsolete("Use the State field instead")]
        public static BoolField IsInRecycleBin => new EmptyBoolField();

        public static StringField AllText => new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("DObject.AllText"));

        public static StringField AllSnapshotsReason => new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("Dobject.SnapshotsReason"));

        public static DateTimeField SnapshotsCreated => new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("Dobject.SnapshotsCreated"));

        /// <summary>
        /// Built on UserStateIdField and exposed through the GuidField wrapper, as
        /// AttributeFields.State does.
        /// </summary>
        public static GuidField StateId => new GuidField(new Welletec.Pilot.SDK.Search.Fields.UserStateIdField("DObject.StateId"));

        public static GuidField Context => new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.Context", FieldComparerType.Default));

        public static Int32Field SignatureAwaitingBy => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.SignAwaitingPositions", FieldComparerType.Default));

        public static Int32Field SignedBy => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.SignedPositions", FieldComparerType.Default));

        /// <summary>
        /// Size fields are Int64, so byte counts beyond int range, such as 5000000000, fit in Be
        /// and BeInRange.
        /// </summary>
        public static Int64Field LargestFileInActualSnapshotSizeInBytes => new Int64Field(new Welletec.Pilot.SDK.Search.Fields.Int64Field("DObject.LargestFileInActualSnapshotSizeInBytes"));

        public static Int64Field AllFilesInActualSnapshotSizeInBytes => new Int64Field(new Welletec.Pilot.SDK.Search.Fields.Int64Field("DObject.AllFilesInActualSnapshotSizeInBytes"));

        public static Int64Field AllFilesSizeInBytes => new Int64Field(new Welletec.Pilot.SDK.Search.Fields.Int64Field("DObject.AllFilesSizeInBytes"));

        public static Int32Field Level => new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.Level", FieldComparerType.Default));
    }
}
