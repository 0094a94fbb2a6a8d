/*
 * Base for argument terminators: every end token uses the shared end alias and serializes as
 * exactly that text.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class EndToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.EndAlias;

        public override string SerializationAlias => Alias;
    }
}
