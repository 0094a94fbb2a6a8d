/*
 * Turns each SignSaveMode into its localized caption from Resources, covering DoNotSave and the
 * three formats; any other value throws NotSupportedException.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    internal class SignSaveModeToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if value is null or not a SignSaveMode, so a binding must
            // supply that enum.
            switch ((SignSaveMode)value)
            {
                case SignSaveMode.DoNotSave:
                    return Resources.SaveModeDoNotSave;
                case SignSaveMode.SaveAsSeparateFiles:
                    return Resources.SignSaveModeSeparateFiles;
                case SignSaveMode.MergeIntoSingleFile:
                    return Resources.SignSaveModeMergeIntoOneFile;
                case SignSaveMode.WithAttachedGostSign:
                    return Resources.SignSaveModeAttachToDocument;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
