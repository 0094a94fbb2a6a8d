/*
 * Turns a PrintRepresentationSaveMode value into its display text from the resource strings,
 * through the Convert override of BaseValueConverter.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    class PrintRepresentationSaveModeToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so null or a value of another type throws before any
            // case is chosen.
            switch ((PrintRepresentationSaveMode)value)
            {
                case PrintRepresentationSaveMode.DoNotSave:
                    return Resources.SaveModeDoNotSave;
                case PrintRepresentationSaveMode.Save:
                    return Resources.SaveModeSave;
                // A number outside the two members, such as (PrintRepresentationSaveMode)5, throws
                // instead of giving text.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
