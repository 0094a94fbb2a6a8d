/*
 * Defines the contract through which installer logic gets its view objects and shows dialogs. The
 * progress view takes a silent flag. Question and directory dialogs return a bool, and the
 * directory dialog also passes a path back through an out parameter.
 */
using System.Windows;
using Welletec.Pilot.Installer.Dialogs.Views;

namespace Welletec.Pilot.Installer.Dialogs
{
    public interface IDialogService
    {
        ProgressView GetProgressView(bool silent);
        InstallView GetInstallView();
        FinishView GetFinishView();
        MaintenanceWelcomeView GetMaintenanceWelcomeView();
        UpdateView GetUpdateView();
        void ShowInformationDialog(string info);
        bool ShowQuestionDialog(string info);
        void ShowErrorDialog(string info);
        bool ShowOpenDirectoryDialog(string description, string currentDir, out string directory);
    }
}
