/*
 * Exports a MEF settings feature whose editor is one checkbox stored as the text "True" or
 * "False". The host must call SetValueProvider before reading Editor, because the getter reads and
 * writes only through that provider.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PDF2XPS
{
    [Export(typeof(ISettingsFeature))]
    public class KeepPdfSettingsFeature : ISettingsFeature
    {
        public const string SETTING_KEY = @"KeepPdf_4CA40274-76B6-42C6-89FB-E2D3D884D851";

        private ISettingValueProvider _settingValueProvider;

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
        }

        public string Key => SETTING_KEY;
        public string Title => Welletec.Pilot.PDF2XPS.Properties.Resources.KeepPdf;

        public FrameworkElement Editor
        {
            get
            {
                var value = _settingValueProvider.GetValue();
                // An empty, missing or unparseable value counts as unchecked; "True" gives
                // checked, while "yes" gives unchecked.
                var val = !string.IsNullOrEmpty(value) && bool.TryParse(value, out var b) && b;
                var view = new SettingsFeatureView
                {
                    cbKeepPdf = {IsChecked = val}
                };
                // Each Editor read builds a new view with its own handlers, and bool.ToString
                // writes "True" or "False", which bool.TryParse reads back.
                view.cbKeepPdf.Checked += (o, e) => _settingValueProvider.SetValue(true.ToString());
                view.cbKeepPdf.Unchecked += (o, e) => _settingValueProvider.SetValue(false.ToString());
                return view;
            }
        }
    }
}
