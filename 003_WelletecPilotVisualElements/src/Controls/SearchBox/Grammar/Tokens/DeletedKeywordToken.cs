/*
 * Date keyword for the deletion date, with a localized alias and hint. It serializes under the
 * fixed SearchTokenAliases name and takes its grammar from DateKeywordBaseToken.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DeletedKeywordToken : DateKeywordBaseToken
    {
        public override string Alias => Resources.DeletedTokenAlias;

        public override string Hint => Resources.DeletedTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.DeletedTokenAlias;
    }
}
