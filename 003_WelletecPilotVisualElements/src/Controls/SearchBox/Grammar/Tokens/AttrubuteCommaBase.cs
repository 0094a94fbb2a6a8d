/*
 * Base for attribute comma tokens, supplying their hint text from localized resources.
 */
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class AttributeCommaBase : CommaToken
    {
        /// <summary>
        /// Subclasses inherit this hint unless they override it again.
        /// </summary>
        public override string Hint => LocalizationResources.AttributeCommaTokenHint;
    }
}
