/*
 * Filter rule usable from XAML that matches an Administrator when the filter is empty or appears
 * in its display name or login, ignoring case.
 */
using Welletec.Pilot.Theme.Controls;
using System;
using System.Windows.Markup;


namespace Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings
{
    internal class AdministratorFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// A null item fails the match, but any item that is not an Administrator throws on the
        /// cast.
        /// </summary>
        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return true;
            }

            var extUser = (Administrator)obj;
            if (extUser == null)
            {
                return false;
            }

            return ContainsText(extUser, filter);
        }

        private bool ContainsText(Administrator entity, string text)
        {
            // For example, the filter "adm" matches the display name "Main ADMIN".
            return entity.DisplayName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1
                   || entity.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
