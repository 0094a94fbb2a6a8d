/*
 * Runs the update without the wizard pages. The constructor fixes the title and update mode and
 * plans an Install action. When detection completes, the bundle's Version variable is compared
 * with the related version: if it is not newer, the dispatcher is shut down; otherwise the silent
 * progress view is shown and the planned action is applied.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Welletec.Pilot.Installer.Dialogs.Enums;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Welletec.Pilot.Installer.Dialogs
{
    public class SilentUpdateViewModel : MainWindowViewModel
    {
        public SilentUpdateViewModel(Model model, Dispatcher dispatcher) 
            : base(model, dispatcher, false, false)
        {
            this.Title = string.Format(LocalizationResources.strTitleUpdateFormat, this.ProductName);
            this.InstallationMode = InstallationMode.Update;
            this.PlanAction(LaunchAction.Install);
        }

        protected override void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            LogMessage("OnDetectComplete has been invoked with params: e.Status = {0}", e.Status);

            Version tempVersion = new Version(1, 0, 0, 0);
            if (Bootstrapper.Engine.StringVariables.Contains("Version"))
            {
                tempVersion = new Version(Bootstrapper.Engine.StringVariables["Version"]);
            }

            // Закрываем обработку, если обновление не требуется
            if (tempVersion <= _relatedVersion)
            {
                // Ending the dispatcher loop closes the UI thread without applying anything.
                this._dispatcher.InvokeShutdown();
                return;
            }

            // Both callbacks are queued at the same priority, so the progress view is set before
            // ApplyAction runs.
            this._dispatcher.BeginInvoke((Action)delegate() { CurrentView = this._dialogService.GetProgressView(true); });

            this._dispatcher.BeginInvoke((Action)delegate() { this.ApplyAction(); });
        }   
    }
}
