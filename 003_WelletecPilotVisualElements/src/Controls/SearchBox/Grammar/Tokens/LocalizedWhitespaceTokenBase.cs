/*
 * Shared base for whitespace tokens: the alias and serialized form are both the fixed whitespace
 * alias, and the hint comes from localized resources.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class LocalizedWhitespaceTokenBase : WhitespaceTokenBase
    {
        public override string Alias => SearchTokenAliases.WhitespaceAlias;

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.WhitespaceTokenHint;
    }
}
