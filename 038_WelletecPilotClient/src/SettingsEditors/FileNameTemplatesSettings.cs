using System.Windows;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// The file name templates of saved documents (the XML FileNameTemplates reads); a value
    /// that is not XML is refused with the parser's reason (its XmlParsingException).
    /// </summary>
    class FileNameTemplatesSettings : SettingsFeature
    {
        public FileNameTemplatesSettings(string key, string title, FrameworkElement editor) : base(key, title, editor)
        {
        }

        public override bool IsValid(string settingsItemValue)
        {
            FileNameTemplates.Parse(settingsItemValue);
            return true;
        }
    }
}
