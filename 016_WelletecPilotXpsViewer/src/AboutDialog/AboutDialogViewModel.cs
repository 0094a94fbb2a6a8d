/*
 * Builds the text for an about dialog once, in the constructor: a title from the product name, a
 * version line and a two-line OS description. It also exposes two commands that hand the localized
 * license page and the logs path to the shell. Every value is read-only after construction. The
 * final NotifyOfAllPropertiesChanged raises change notification so that bindings read the finished
 * values.
 */
namespace Welletec.Pilot.XpsViewer.AboutDialog
{
using Caliburn.Micro;
using PropertyChangedBase = Welletec.Pilot.VisualElements.Tools.PropertyChangedBase;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Input;
    using Microsoft.Practices.Prism.Commands;
    using Properties;
    using VisualElements.Tools;
    using Welletec.Pilot.Common;
    using Microsoft.VisualBasic.Devices;
    public class AboutDialogViewModel : PropertyChangedBase
    {
        private readonly string _logsPath;
        private readonly string _version;
        private readonly string _osInfo;
        private readonly string _title;
        private readonly DelegateCommand _showLicenseCommand;
        private readonly DelegateCommand _showLogCommand;

        public ICommand ShowLicenseCommand
        {
            get { return _showLicenseCommand; }
        }

        public ICommand ShowLogCommand
        {
            get { return _showLogCommand; }
        }

        public string SupportLogLocationText { get; private set; }

        public AboutDialogViewModel(string productName, string logsPath)
        {
            _logsPath = logsPath;

            // A non-null value from GetFakeVersion takes precedence and is shown with a " (FAKE)"
            // suffix. Otherwise the version comes from the entry assembly's file-version
            // attribute.
            var version = Welletec.Pilot.Common.Utils.ClientVersionExtension.GetFakeVersion();
            if (version != null)
            {
                _version = version?.ToString() + " (FAKE)";
                _version = string.Format(Resources.VersionStringFormat, _version);
            }
            else
            {
                var attribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // If the entry assembly has no file-version attribute, an empty string is
                // inserted, so the version line shows only the format text.
                _version = attribute.Length == 0 ? string.Empty : ((AssemblyFileVersionAttribute)attribute[0]).Version;
                _version = string.Format(Resources.VersionStringFormat, _version);
            }
            var osName = string.Format(Resources.OsNameStringFormat, new Computer().Info.OSFullName);
            // This reports the bitness of the operating system, not of the process, so a 32-bit
            // process on 64-bit Windows still shows "64-bit".
            var osType = string.Format(Resources.OsTypeStringFormat, Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
            _osInfo = osName + Environment.NewLine + osType;
            _title = String.Format(Resources.AboutProgramFormat, productName);
            SupportLogLocationText = Resources.SupportProgramFormat;

            _showLicenseCommand = new DelegateCommand(ShowLicense);
            _showLogCommand = new DelegateCommand(ShowLog);
            NotifyOfAllPropertiesChanged();
        }

        public string Title
        {
            get { return _title; }
        }

        public string Version
        {
            get { return _version; }
        }

        public string OsInfo
        {
            get { return _osInfo; }
        }

        private void ShowLicense()
        {
            // The path is the base directory, then the UI culture name, then License.html. For
            // culture "de-DE" this gives <base>\de-DE\License.html, which is opened with the
            // shell's default handler.
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Thread.CurrentThread.CurrentUICulture.ToString(), "License.html"));
        }

        private void ShowLog()
        {
            // The logs path is passed as given, so it opens through whatever the shell associates
            // with it.
            Process.Start(_logsPath);
        }
    }
}
