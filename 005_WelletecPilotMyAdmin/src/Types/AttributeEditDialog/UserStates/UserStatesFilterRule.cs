/*
 * Filter rule, usable in XAML, that keeps user state rows whose Name or DisplayName contains the
 * filter text, ignoring case under the invariant culture; an empty filter keeps every row.
 */
using Welletec.Pilot.Theme.Controls;
using System;
using System.Windows.Markup;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    internal class UserStatesFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;
            
            // Direct cast: a null item is rejected, but an item of another type throws
            // InvalidCastException.
            var state = (UserStateNodeViewModel)obj;
            if (state == null)
                return false;

            return ContainsText(state, filter);
        }
        
         private bool ContainsText(UserStateNodeViewModel state, string text)
        {
            // When one field is empty, only the other is searched. Example: Name empty,
            // DisplayName "Approved" and filter "PROV" match through this first branch.
            if (string.IsNullOrEmpty(state.Name) && !string.IsNullOrEmpty(state.DisplayName))
                return state.DisplayName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
            
            if (!string.IsNullOrEmpty(state.Name) && string.IsNullOrEmpty(state.DisplayName))
                return state.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        
            return state.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1 || state.DisplayName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
