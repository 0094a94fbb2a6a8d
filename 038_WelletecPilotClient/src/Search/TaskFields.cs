/*
 * Obsolete catalog of task search fields, built the same way as ObjectFields: every getter returns
 * a new client field wrapping an SDK field. Id, CreatedDate and AllText use the shared DObject
 * names. The task attributes use index names that combine an attribute name with an identifier.
 * Numeric task attributes are indexed as 64-bit values, unlike the Int32 object fields.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.Fields;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    [Obsolete]
	public static class TaskFields
	{
		public static GuidField Id
		{
			get { return new GuidField(new Welletec.Pilot.SDK.Search.Fields.GuidField("DObject.Id")); }
		}

		public static Int32To64Field InitiatorPositionId
		{
			get { return new Int32To64Field(new Welletec.Pilot.SDK.Search.Fields.Int32To64Field("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7")); }
		}

		public static Int32To64Field ExecutorPositionId
		{
			get { return new Int32To64Field(new Welletec.Pilot.SDK.Search.Fields.Int32To64Field("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3")); }
		}

		public static StringField AuditorsPositionId
		{
			// Typed as a string field, even though it is named as a position id.
			get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7")); }
		}

		public static DateTimeField CreatedDate
		{
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DObject.Created")); }
		}

		public static EnumField<State> State
		{
			// The state enum is matched as Int64; CreateTaskQueryBuilder uses it to exclude
			// State.None.
			get { return new EnumAsInt64Field<State>(new Welletec.Pilot.SDK.Search.Fields.EnumAsInt64Field<State>("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22")); }
		}

		public static StringField Title
		{
			get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("Title 578C65E3-A95E-44A5-942A-D3FA04956B82")); }
		}

		public static StringField Description
		{
			get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25")); }
		}

		public static DateTimeField DeadlineDate
		{
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05")); }
		}

		public static DateTimeField DateOfAssignment
		{
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD")); }
		}

		public static DateTimeField DateOfCompletion
		{
			// Index names are matched exactly as written, so each name's separator, underscore or
			// space, must be kept.
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082")); }
		}

		public static DateTimeField DateOfStart
		{
			get { return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0")); }
		}
		
		public static EnumField<TaskKind> Kind
		{
			get { return new EnumAsInt64Field<TaskKind>(new Welletec.Pilot.SDK.Search.Fields.EnumAsInt64Field<TaskKind>("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC")); }
		}

		public static StringField AllText
        {
            get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("DObject.AllText")); }
		}

		public static BoolField TaskIsVersion
        {
			// The flag is indexed as Int64; CreateTaskQueryBuilder requires it to be false.
			get { return new BoolAsInt64Field(new Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD")); }
		}

        [Obsolete]
		public static BoolField IsAgreement
        {
            // The flag is stored as a string attribute.
            get { return new BoolAsStringAttributeField(new Welletec.Pilot.SDK.Search.Fields.BoolAsStringAttributeField("TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21")); }
		}

		public static StringField Tag
        {
			get { return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243")); }
		}
	}
}
