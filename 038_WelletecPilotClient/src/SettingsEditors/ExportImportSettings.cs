using System.Windows;
using System.Xml;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// The export/import map of types and attributes (the XML AttrsAndTypesMap reads); a value
    /// that is not such XML is refused with the parser's reason.
    /// </summary>
    class ExportImportSettings : SettingsFeature
    {
        public ExportImportSettings(string key, string title, FrameworkElement editor) : base(key, title, editor)
        {
        }

        public override bool IsValid(string settingsItemValue)
        {
            try
            {
                new AttrsAndTypesMap(settingsItemValue);
                return true;
            }
            catch (XmlException e)
            {
                throw new PilotException(e.Message);
            }
        }
    }
}
