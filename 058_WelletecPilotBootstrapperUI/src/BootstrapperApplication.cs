/*
 * Hosts a WiX Burn bootstrapper application that either runs a quiet uninstall with no window or
 * shows a WPF UI. For a quiet uninstall, Run detects and plans, and then the PlanComplete and
 * ApplyComplete handlers apply and quit in turn, each one unsubscribing itself. Otherwise Run
 * reads engine variables to build the color scheme and theme, and writes a few variables back. It
 * then shows either the full window or a silent-update view and blocks in the dispatcher loop,
 * quitting with the model's final result. MSI error messages are shown in a message box on the
 * dispatcher thread.
 */
using Welletec.Pilot.Installer.Dialogs;
using System;
using System.Linq;
using System.Windows.Threading;

namespace Welletec.Pilot.Bootstrapper.UI
{
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System.Windows;

    public class BootstrapperApplication : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication, IDisposable
    {
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// True for an uninstall at any display level except Full, so both passive and silent
        /// uninstalls skip the UI.
        /// </summary>
        private bool UninstallQuiet
        {
            get
            {
                return Command.Action == LaunchAction.Uninstall && Command.Display != Display.Full;
            }
        }

        /// <summary>
        /// Only Display.None counts, so a passive install still gets the full window.
        /// </summary>
        private bool InstallQuiet
        {
            get
            {
                return Command.Action == LaunchAction.Install && Command.Display == Display.None;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool managed)
        {
        }

        protected override void Run()
        {
           
            if (UninstallQuiet)
            {
                Engine.Log(LogLevel.Verbose, "Quiet uninstall");
                Engine.Detect();
                PlanComplete += this.OnPlanComplete;
                Engine.Plan(LaunchAction.Uninstall);
            }
            else
            {
                this.ExecuteMsiMessage += this.HandleMessage;
                // bool.Parse throws unless the variable holds "True" or "False", ignoring case.
                var isServer = bool.Parse(Engine.StringVariables["IsServer"]);
                var isShowRunChek = bool.Parse(Engine.StringVariables["IsShowRunChek"]);
                // Expects four comma-separated bytes in A,R,G,B order; for example "255,0,120,215"
                // gives an opaque color, and fewer parts throws.
                var colorSchemeParts = Engine.StringVariables["ColorScheme"].Split(',');
                var color = System.Windows.Media.Color.FromArgb(byte.Parse(colorSchemeParts[0]), byte.Parse(colorSchemeParts[1]), byte.Parse(colorSchemeParts[2]), byte.Parse(colorSchemeParts[3]));
                var themeName = Themes.ThemeNames.Standart;
                var themeNameings = Engine.StringVariables["Theme"];
                if (!string.IsNullOrEmpty(themeNameings))
                {
                    // Any theme value ending in "Sith" selects that theme; an empty value or any
                    // other value keeps Standart.
                    if (themeNameings.EndsWith("Sith"))
                    {
                        themeName = Themes.ThemeNames.Sith;
                    }
                }
                Theme.ColorScheme.ColorScheme.Initialize(color, themeName);
                Engine.CloseSplashScreen();
                // Captured on the thread that later runs the loop, before the model and views
                // receive it.
                Dispatcher = Dispatcher.CurrentDispatcher;
                var model = new Model(this);
                Engine.StringVariables["ExeFolder"] = AppDomain.CurrentDomain.BaseDirectory;
                Engine.StringVariables["BundleId"] = model.BundleInfo.BundleAttributes.Id;
                // For example, "-db:Main,Archive" stores "Main,Archive", but only when the bundle
                // is a server bundle.
                var argument = Command.GetCommandLineArgs().FirstOrDefault(a => a.Contains("-db:"));
                if (isServer && argument != null)
                {
                    var argumentValue = argument.Substring(argument.IndexOf(':') + 1);
                    Engine.StringVariables["DatabasesToSetup"] = argumentValue;
                }

                if (!this.InstallQuiet)
                {
                    Engine.Log(LogLevel.Verbose, "Creating UI");

                    var viewModel = new MainWindowViewModel(model, this.Dispatcher, isServer, isShowRunChek);
                    var view = new MainWindow(viewModel, this.Dispatcher);
                    view.Show();
                }
                else
                {
                    Engine.Log(LogLevel.Verbose, "Quiet install");
                    // Sets the Update flag for the silent path.
                    Engine.NumericVariables["Update"] = 1;
                    var viewModel = new SilentUpdateViewModel(model, this.Dispatcher);
                    var view = new SilentUpdateView(viewModel, Dispatcher);
                    view.Show();
                }

                // Blocks until the dispatcher shuts down; the handler is removed afterwards so
                // that no later message reaches it.
                Dispatcher.Run();
                this.ExecuteMsiMessage -= this.HandleMessage;
                Engine.Quit(model.FinalResult);
            }
        }

        private void HandleMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Invoke is synchronous, so the engine's callback waits until the box is dismissed.
            Dispatcher.Invoke(() =>
            {
                // show error message
                if (e.MessageType == InstallMessage.Error)
                {
                    MessageBox.Show(e.Message);
                }
            });
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs planCompleteEventArgs)
        {
            // Unsubscribes first so the handler runs once; the apply-complete handler is attached
            // before Apply starts.
            PlanComplete -= this.OnPlanComplete;
            ApplyComplete += this.OnApplyComplete;
            // Passes no parent window handle because no window exists on this path.
            Engine.Apply(IntPtr.Zero);
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs applyCompleteEventArgs)
        {
            ApplyComplete -= this.OnApplyComplete;
            Engine.Log(LogLevel.Verbose, "STATUS APPLY COMPLETE UNINSTALL - " + applyCompleteEventArgs.Status.ToString());
            Engine.Quit(applyCompleteEventArgs.Status);
        }
    }
}
