/*
 * Decides whether a signature's display text matches a space-separated search filter. As a markup
 * extension it returns itself, so XAML can place it wherever an IFilterRule is expected. Matches
 * casts the item to SignatureDisplayParams and requires every filter word to appear, ignoring
 * case, in at least one of its text fields.
 */
using System;
using System.Linq;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.XpsRender.Annotations
{
    internal class SignatureFilterRule : System.Windows.Markup.MarkupExtension, IFilterRule
    {
        /// <summary>
        /// Returning this instance lets markup use the rule object directly.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider) => this;

        public bool Matches(object obj, string filter)
        {
            return CalcMatchesFilter((SignatureDisplayParams)obj, filter);
        }

        private bool CalcMatchesFilter(SignatureDisplayParams signature, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                throw new InvalidOperationException("Filter is empty");
            }

            // Words are combined with AND: "jo smith" matches only if "jo" and "smith" each occur
            // in some field, and repeated spaces yield no empty words.
            return filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(filterPart => ContainsText(signature, filterPart));
        }

        private bool ContainsText(SignatureDisplayParams signature, string text)
        {
            if ((signature.Role != null && signature.Role.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
                || signature.SignerName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1
                || (signature.SignDate != null && signature.SignDate.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
                || signature.NoSignText.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1
                || signature.SignedText.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                return true;
            }

            return false;
        }
    }
}
