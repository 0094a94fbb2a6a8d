/*
 * Code-behind for a connection dialog: it loads its XAML layout, exposes the "password" text box
 * through IPasswordHolder as a SecureString, and re-runs the view model's settings validation
 * whenever the password text changes.
 */
using Welletec.Pilot.Installer.Dialogs.Views;
using System.Reactive.Linq;
using System.Security;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    public class ConnectionDialogView : PilotDialog, IPasswordHolder
    {
        public ConnectionDialogView()
        {
            // Must run before any FindControl lookup, since the named controls exist only after
            // the XAML is loaded.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        SecureString IPasswordHolder.Password
        {
            // Each read converts the box's current text anew, so no copy of the password is cached
            // here.
            get => this.FindControl<TextBox>("password").Text.ConvertToSecureString();
            set => this.FindControl<TextBox>("password").Text = value.ConvertToUnsecureString();
        }

        // 049's holder also carries a repeated password; these dialogs ask for none.
        SecureString IPasswordHolder.RepeatPassword { get => null; set { } }

        private void Password_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // If DataContext is not a ConnectionDialogViewModel, the edit triggers no validation.
            var viewModel = DataContext as ConnectionDialogViewModel;
            viewModel?.ValidateSettings();
        }
    }
}
