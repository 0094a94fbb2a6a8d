/*
 * Base for argument tokens whose default invalid-value message inserts the token's current Value
 * into a general localized format string.
 */
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    public abstract class ArgumentToken : ArgumentTokenBase
    {
        public override string InvalidValueMessage => string.Format(
            Resources.SearchArgumentTokenGeneralErrorFormatString,
            Value);
    }
}
