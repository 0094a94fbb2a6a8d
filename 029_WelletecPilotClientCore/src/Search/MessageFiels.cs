/*
 * Exposes message text as a string search field under a fixed name, building a new wrapper on each
 * read.
 */
using Welletec.Pilot.ClientCore.Search.Fields;
using SDK = Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search
{
    public class MessageFiels
    {
        public static StringField Text => new StringField(new SDK.Search.Fields.StringField("DMessage.Text"));
    }
}
