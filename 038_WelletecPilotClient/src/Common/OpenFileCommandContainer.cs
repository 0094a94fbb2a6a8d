/*
 * Builds three launch commands that share one path through Open: it rechecks the host's
 * CanOpenFile, awaits the host's GetFilePathAsync, and passes the path to that command's launch
 * action. The "open with" list is built in one of two ways. The context menu variant builds it
 * once, at menu build time. The toolbar variant builds it again each time the submenu is
 * requested. Both bind every registered application to the same parameterized command, with its
 * executable as the parameter. The owner must call RaiseCanExecuteChanged when the host's ability
 * to open changes, or bound controls keep a stale enabled state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.FileAssociation;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using log4net;

namespace Welletec.Pilot.Client.Common
{
    /// <summary>
    /// The open commands of a list's selected file: open with the default application, and the
    /// "open with" items (the applications registered for the file's extension, then the system's
    /// own "open with" choice), in a context menu or a toolbar. The host says whether a file can be
    /// opened and fetches it.
    /// </summary>
    public class OpenFileCommandContainer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OpenFileCommandContainer));

        private readonly IOpenFileCommandContainerHost _host;

        public OpenFileCommandContainer(IOpenFileCommandContainerHost host)
        {
            // A null host fails at construction, so no later member checks _host.
            _host = host ?? throw new ArgumentNullException(nameof(host));
            // UseShellExecute true lets the shell choose the application associated with the
            // path's extension. CanExecute goes straight to the host.
            OpenFileWithDefaultAppCommand = new DelegateCommand(() => Open(path => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })), _host.CanOpenFile);
            // Starts the executable directly, without the shell. The path is quoted so spaces stay
            // inside one argument. For C:\Docs\a b.txt the arguments are "C:\Docs\a b.txt" and the
            // working directory is C:\Docs. A root path, whose directory name is null, gets an
            // empty working directory. CanExecute ignores the application parameter.
            OpenFileWithAppCommand = new DelegateCommand<string>(application => Open(path => Process.Start(new ProcessStartInfo
            {
                FileName = application,
                Arguments = $"\"{path}\"",
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(path) ?? string.Empty,
                Verb = "OPEN"
            })), application => _host.CanOpenFile());
            // Starts rundll32, which calls the shell's OpenAs_RunDLL entry with the path so the
            // system's own application chooser opens.
            OpenFileWithOtherAppCommand = new DelegateCommand(() => Open(path => Process.Start("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {path}")), _host.CanOpenFile);
        }

        public DelegateCommand OpenFileWithDefaultAppCommand { get; }

        /// <summary>
        /// Takes the application's executable as its parameter.
        /// </summary>
        public DelegateCommand<string> OpenFileWithAppCommand { get; }

        public DelegateCommand OpenFileWithOtherAppCommand { get; }

        public void RaiseCanExecuteChanged()
        {
            OpenFileWithDefaultAppCommand.RaiseCanExecuteChanged();
            OpenFileWithAppCommand.RaiseCanExecuteChanged();
            OpenFileWithOtherAppCommand.RaiseCanExecuteChanged();
        }

        public void BuildOpenWith(IContextMenuBuilder builder)
        {
            // The enabled state is read once here, when the menu is built. It does not follow
            // later changes.
            var subMenu = builder.AddItem("miOpenWith")
                .WithIcon(Theme.Icons.Instance.OpenWithIcon)
                .WithIsEnabled(_host.CanOpenFile())
                .CreateSubMenu();
            var applications = GetApplications();
            foreach (var application in applications)
            {
                subMenu.AddItem(ApplicationItemName(application))
                    .WithHeader(application.Name)
                    .WithIcon(application.ImageSource)
                    .WithCommand(OpenFileWithAppCommand)
                    .WithCommandParameter(application.Executable);
            }

            // The separator appears only when applications were found, so with none the chooser
            // item stands alone.
            if (applications.Any())
                subMenu.AddSeparator();

            subMenu.AddItem("miOpenWithOtherApp")
                .WithCommand(OpenFileWithOtherAppCommand);
        }

        public void BuildOpenWith(IToolbarBuilder builder)
        {
            var menuItem = builder.AddMenuItem("miOpenWith");
            menuItem.WithIcon(Theme.Icons.Instance.OpenWithIcon)
                .WithShowCaption(false)
                .WithIsEnabled(_host.CanOpenFile());
            // The lookup runs inside the handler, so every opening of the toolbar submenu reflects
            // the current extension and associations.
            menuItem.SubmenuRequested += (o, e) =>
            {
                var applications = GetApplications();
                foreach (var application in applications)
                {
                    e.Builder.AddButtonItem(ApplicationItemName(application))
                        .WithHeader(application.Name)
                        .WithIcon(application.ImageSource)
                        .WithCommand(OpenFileWithAppCommand)
                        .WithCommandParameter(application.Executable);
                }

                if (applications.Any())
                    e.Builder.AddSeparator();

                e.Builder.AddButtonItem("miOpenWithOtherApp")
                    .WithCommand(OpenFileWithOtherAppCommand);
            };
        }

        /// <summary>
        /// A null or empty extension returns an empty list without querying the provider. ToList
        /// materializes the result so Any and foreach do not enumerate it twice.
        /// </summary>
        private System.Collections.Generic.List<Tools.ApplicationInfo> GetApplications()
        {
            var extension = _host.GetFileExtension();
            if (string.IsNullOrEmpty(extension))
                return new System.Collections.Generic.List<Tools.ApplicationInfo>();
            return FileAssociationProvider.GetApplicationsForExtension(extension).ToList();
        }

        /// <summary>
        /// The item id keeps only the letters and digits of the application's name.
        /// </summary>
        private static string ApplicationItemName(Tools.ApplicationInfo application)
        {
            // For example, "Notepad++ (x64)" gives miOpenWithApp_Notepadx64, and a null name gives
            // miOpenWithApp_. Names differing only in punctuation get the same id.
            return $"miOpenWithApp_{string.Concat((application.Name ?? string.Empty).Where(char.IsLetterOrDigit))}";
        }

        /// <summary>
        /// This is async void, so every failure has to be caught inside: callers cannot await it.
        /// CanOpenFile is rechecked because state may have changed since the command was enabled. A
        /// null path ends the call quietly, and errors from fetching or launching are only logged.
        /// </summary>
        private async void Open(Action<string> start)
        {
            if (!_host.CanOpenFile())
                return;

            try
            {
                var path = await _host.GetFilePathAsync();
                if (path == null)
                    return;
                start(path);
            }
            catch (Exception e)
            {
                Logger.Error("Opening a file failed", e);
            }
        }
    }
}
