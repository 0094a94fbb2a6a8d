/*
 * Date keyword for the creation date. The displayed alias and hint are localized, the serialized
 * alias is the fixed SearchTokenAliases value, and DateKeywordBaseToken supplies what follows.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class CreatedKeywordToken : DateKeywordBaseToken
    {
        public override string Alias => Resources.CreatedTokenAlias;

        public override string Hint => Resources.CreatedTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.CreatedTokenAlias;
    }
}
