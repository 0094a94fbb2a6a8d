/*
 * Date keyword for the changed date. Its displayed alias and hint come from localized resources,
 * while serialization uses the fixed SearchTokenAliases name; the grammar comes from
 * DateKeywordBaseToken.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ChangedKeywordToken : DateKeywordBaseToken
    {
        public override string Alias => Resources.ChangedTokenAlias;

        public override string Hint => Resources.ChangedTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.ChangedTokenAlias;
    }
}
