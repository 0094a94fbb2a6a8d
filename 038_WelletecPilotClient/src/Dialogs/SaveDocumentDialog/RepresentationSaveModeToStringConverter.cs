/*
 * WPF value converter that maps a RepresentationSaveMode to its localized display string from the
 * project resources. Only DoNotSave and Save are handled; any other enum value throws
 * NotSupportedException, and a null or non-enum value fails on the cast.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    class RepresentationSaveModeToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((RepresentationSaveMode)value)
            {
                case RepresentationSaveMode.DoNotSave:
                    return Properties.Resources.SaveModeDoNotSave;
                case RepresentationSaveMode.Save:
                    return Properties.Resources.SaveModeSave;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
