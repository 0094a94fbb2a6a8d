/*
 * WPF value converter that maps a SaveIfExistingMode to its localized display string from the
 * project resources. Only Overwrite and GenerateUniqueFileName are handled; any other enum value
 * throws NotSupportedException, and a null or non-enum value fails on the cast.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    class SaveIfExistingModeToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((SaveIfExistingMode)value)
            {
                case SaveIfExistingMode.Overwrite:
                    return Properties.Resources.Overwrite;
                case SaveIfExistingMode.GenerateUniqueFileName:
                    return Properties.Resources.GenerateUniqueName;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
