/*
 * Lists the search fields for objects. Each static property builds a new SDK field under a literal
 * field name and wraps it in the client field type, so every read returns a fresh instance. The
 * names are passed exactly as written, case included, and searches match only when they equal the
 * stored field names.
 */
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.DataClasses;
using SDK = Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search
{
    public class ObjectFields
    {
        public static GuidField Id => new GuidField(new SDK.GuidField("DObject.Id"));

        public static GuidField ParentId => new GuidField(new SDK.GuidField("DObject.ParentId"));

        public static Int32Field TypeId => new Int32Field(new SDK.Int32Field("DObject.TypeId"));

        public static Int32Field CreatorId => new Int32Field(new SDK.Int32Field("DObject.CreatorId"));

        public static DateTimeField CreatedDate => new DateTimeField(new SDK.DateTimeField("DObject.Created"));

        public static Int32Field ModifiedBy => new Int32Field(new SDK.Int32Field("DObject.ModifiedBy"));

        public static DateTimeField ModifiedDate => new DateTimeField(new SDK.DateTimeField("DObject.ModifiedDate"));

        public static DateTimeField StateDate => new DateTimeField(new SDK.DateTimeField("DObject.State.Date"));

        /// <summary>
        /// This boolean is stored as an Int32 field, unlike AttributeFields.Bool, which uses an
        /// Int64 field.
        /// </summary>
        public static BoolField IsSecret => new BoolAsInt32Field(new SDK.BoolAsInt32Field("DObject.IsSecret"));

        /// <summary>
        /// The ObjectState enum is searched through an Int32-backed field.
        /// </summary>
        public static EnumField<ObjectState> ObjectState => new EnumAsInt32Field<ObjectState>(new SDK.EnumAsInt32Field<ObjectState>("DObject.State.State"));

        public static Int32Field StateChangedPersonId => new Int32Field(new SDK.Int32Field("DObject.State.PersonId"));

        public static Int32Field StateChangedPositionId => new Int32Field(new SDK.Int32Field("DObject.State.PositionId"));

        /// <summary>
        /// Backed by an EmptyBoolField rather than by an SDK field with a name, unlike every other
        /// property in this class.
        /// </summary>
        [System.Obsolete("Use the State field instead")]
        public static BoolField IsInRecycleBin => new EmptyBoolField();

        public static StringField AllText => new StringField(new SDK.StringField("DObject.AllText"));

        public static StringField AllSnapshotsReason => new StringField(new SDK.StringField("Dobject.SnapshotsReason"));

        public static DateTimeField SnapshotsCreated => new DateTimeField(new SDK.DateTimeField("Dobject.SnapshotsCreated"));

        /// <summary>
        /// Built on the SDK's UserStateIdField rather than a plain GuidField, though callers see it
        /// as a GuidField like Id and Context.
        /// </summary>
        public static GuidField StateId => new GuidField(new SDK.UserStateIdField("DObject.StateId"));

        public static GuidField Context => new GuidField(new SDK.GuidField("DObject.Context"));

        public static Int32Field SignatureAwaitingBy => new Int32Field(new SDK.Int32Field("DObject.SignAwaitingPositions"));

        public static Int32Field SignedBy => new Int32Field(new SDK.Int32Field("DObject.SignedPositions"));

        /// <summary>
        /// The three file-size fields are Int64 fields, so byte counts beyond the Int32 range can
        /// be searched.
        /// </summary>
        public static Int64Field LargestFileInActualSnapshotSizeInBytes => new Int64Field(new SDK.Int64Field("DObject.LargestFileInActualSnapshotSizeInBytes"));

        public static Int64Field AllFilesInActualSnapshotSizeInBytes => new Int64Field(new SDK.Int64Field("DObject.AllFilesInActualSnapshotSizeInBytes"));

        public static Int64Field AllFilesSizeInBytes => new Int64Field(new SDK.Int64Field("DObject.AllFilesSizeInBytes"));

        public static Int32Field Level => new Int32Field(new SDK.Int32Field("DObject.Level"));
    }
}
