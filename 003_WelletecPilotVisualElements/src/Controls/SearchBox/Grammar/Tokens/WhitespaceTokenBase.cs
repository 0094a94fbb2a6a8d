/*
 * Base for whitespace keyword tokens. The display alias is the shared WhitespaceAlias, and the
 * hint is a localized whitespace hint.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class WhitespaceTokenBase : KeywordToken
    {
        public override string Alias => SearchTokenAliases.WhitespaceAlias;

        /// <summary>
        /// SerializationAlias returns Alias, so a subclass that overrides Alias changes both the
        /// displayed and the serialized form.
        /// </summary>
        public override string SerializationAlias => Alias;

        public override string Hint => LocalizationResources.WhitespaceTokenHint;
    }
}
