/*
 * Catalog of search fields for stored objects. Each getter builds a new client field that wraps an
 * SDK field with the index field name, so callers get a fresh instance on every read and build
 * terms from it. The wrapper type matches how the value is indexed: GUID, Int32, date-time,
 * string, or a bool or enum kept as Int32.
 */
using Welletec.Pilot.DataClasses;
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.Fields;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
	public class ObjectFields
	{
		public static GuidField Id
		{
			get { return new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.Id")); }
		}

		public static GuidField ParentId
		{
			get { return new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.ParentId")); }
		}

		public static Int32Field TypeId
		{
			get { return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.TypeId")); }
		}

		public static Int32Field CreatorId
		{
			get { return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.CreatorId")); }
		}

		public static DateTimeField CreatedDate
		{
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DObject.Created")); }
		}

		public static BoolField IsSecret
		{
			// The flag is indexed as an Int32 value and wrapped as a bool.
			get { return new BoolAsInt32Field(new Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field("DObject.IsSecret")); }
		}

	    public static EnumField<ObjectState> ObjectState
	    {
	        // Object state is read from the nested State.State name and matched as an Int32-backed
	        // enum.
	        get { return new EnumAsInt32Field<ObjectState>(new Welletec.Pilot.SDK.Search.Fields.EnumAsInt32Field<ObjectState>("DObject.State.State")); }
	    }

        public static Int32Field StateChangedPersonId
	    {
            get { return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.State.PersonId")); }
        }

	    [Obsolete("Use the State field instead")] 
        public static BoolField IsInRecycleBin
		{
			// Returns EmptyBoolField, whose terms have null Lucene text, so Must and MustNot in
			// QueryBuilderImpl add nothing for this field.
			get { return new EmptyBoolField(); }
		}

		public static StringField AllText
		{
            // Uses the same index name as TaskFields.AllText.
            get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("DObject.AllText")); }
		}

        public static StringField AllSnapshotsReason
        {
            get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("Dobject.SnapshotsReason")); }
        }

        public static DateTimeField SnapshotsCreated
        {
            get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("Dobject.SnapshotsCreated")); }
        }

        public static GuidField Context
		{
            get { return new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.Context")); }
		}

        /// <summary>
        /// Объекты, подписание которых ожидается позицией
        /// </summary>
        public static Int32Field SignatureAwaitingBy
        {
            get
            {
                // An Int32 field, so it is matched against a position id number.
                return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.SignAwaitingPositions"));
            }
        }

        /// <summary>
        /// Объекты, подписанные позицией
        /// </summary>
        public static Int32Field SignedBy
        {
            get
            {
                return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field("DObject.SignedPositions"));
            }
        }
	}
}
