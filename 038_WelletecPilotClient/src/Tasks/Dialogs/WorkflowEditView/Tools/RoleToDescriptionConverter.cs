/*
 * Turns a Roles value into display text through RolesHelper for bindings. As a markup extension it
 * can be written inline in XAML, where ProvideValue returns the converter itself.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    using Client.Dialogs.PositionsSelector.SignatureRequests;
    using ClientCore;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    internal class RoleToDescriptionConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Roles, including null, converts to null.
            if (value is Roles == false)
            {
                return null;
            }
            var @return = RolesHelper.ToString((Roles) value);
            return @return;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
