/*
 * Obsolete set of task search fields under fixed names, with a fresh wrapper built on each read.
 * IsAgreement wraps a boolean stored as a string attribute, and Tag is a plain string field.
 */
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.DataClasses;
using SDK = Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search
{
    [System.Obsolete]
    public static class TaskFields
    {
        public static GuidField Id => new GuidField(new SDK.GuidField("DObject.Id"));

        public static DateTimeField CreatedDate => new DateTimeField(new SDK.DateTimeField("DObject.Created"));

        public static StringField AllText => new StringField(new SDK.StringField("DObject.AllText"));

        [System.Obsolete]
        public static BoolField IsAgreement => new BoolAsStringAttributeField(new SDK.BoolAsStringAttributeField("TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21"));

        public static StringField Tag => new StringField(new SDK.StringField("Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243"));
    }
}
