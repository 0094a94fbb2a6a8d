/*
 * Exposes search fields for file content and file creation date under fixed names, building a new
 * wrapper on each property read.
 */
using Welletec.Pilot.ClientCore.Search.Fields;
using SDK = Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search
{
    public class FileFields
    {
        public static StringField FileContent => new StringField(new SDK.StringField("content"));

        public static DateTimeField CreatedDate => new DateTimeField(new SDK.DateTimeField("creation"));
    }
}
