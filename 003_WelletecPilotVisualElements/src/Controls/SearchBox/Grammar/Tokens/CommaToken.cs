/*
 * Base for comma separators: each shares the separator alias and serializes as that same text,
 * while subclasses choose which tokens may follow.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class CommaToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.SeparatorAlias;

        public override string SerializationAlias => Alias;
    }
}
