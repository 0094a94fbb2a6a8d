/*
 * Supplies search fields for file content and file creation date. Each property builds new wrapper
 * and SDK objects on every access.
 */
using Welletec.Pilot.ClientCore.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search
{
    public class FileFields
    {
        public static StringField FileContent => new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("content"));

        public static DateTimeField CreatedDate => new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("creation"));
    }
}
