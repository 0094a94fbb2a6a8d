using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The model of the client's about window (DialogService.ShowAboutDialog, over the
    /// AboutDialogView the XPS viewer shares): the product's name, the licence data the server
    /// gave, and the folder of the client's logs.
    /// </summary>
    public class AboutDialogViewModel : PropertyChangedBase
    {
        public AboutDialogViewModel(string productName, LicenseExternalData licenseData, string logsPath)
        {
            ProductName = productName;
            LicenseData = licenseData;
            LogsPath = logsPath;
        }

        public string ProductName { get; }

        public LicenseExternalData LicenseData { get; }

        public string LogsPath { get; }
    }
}
