/*
 * Search fields for file data under the fixed index names "content" and "creation". Each property
 * read builds a new wrapper and SDK field, so every caller gets a separate instance.
 */
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    class FileFields
    {
        public static StringField FileContent
        {
            get
            {
                return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField("content"));
            }
        }

        public static DateTimeField CreatedDate
        {
            get
            {
                return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField("creation"));
            }
        }
    }
}
