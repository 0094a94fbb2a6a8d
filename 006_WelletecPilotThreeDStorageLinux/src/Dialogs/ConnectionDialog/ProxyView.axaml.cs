/*
 * Avalonia control that loads its XAML when constructed and exposes the text of its tbxPassword
 * box as the IPasswordHolder password, converting between plain text and SecureString on every get
 * and set.
 */
using Welletec.Pilot.Installer.Dialogs.Views;
using System.Security;
using Avalonia.Controls;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    public class ProxyView : UserControl, IPasswordHolder
    {
        public ProxyView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        SecureString IPasswordHolder.Password
        {
            // Each read builds a new SecureString from the box's current text; the lookup by name
            // relies on the XAML that the constructor loaded.
            get { return this.FindControl<TextBox>("tbxPassword").Text.ConvertToSecureString(); }
            set { this.FindControl<TextBox>("tbxPassword").Text = value.ConvertToUnsecureString(); }
        }

        // 049's holder also carries a repeated password; these dialogs ask for none.
        SecureString IPasswordHolder.RepeatPassword { get => null; set { } }
    }
}
