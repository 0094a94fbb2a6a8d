/*
 * Code-behind for the install screen; it passes its two password boxes to InstallViewModel as
 * SecureStrings through IPasswordHolder, and ViewModel types the DataContext.
 */
using System.Net;
using System.Security;
using System.Windows.Controls;
using Welletec.Pilot.Installer.Dialogs.ViewModels;

namespace Welletec.Pilot.Installer.Dialogs.Views
{
    /// <summary>
    /// Holds the server administrator's password, entered twice, for its view model.
    /// </summary>
    public partial class InstallView : UserControl, IPasswordHolder
    {
        public InstallView()
        {
            InitializeComponent();
        }

        public InstallViewModel ViewModel
        {
            get { return DataContext as InstallViewModel; }
            set { DataContext = value; }
        }

        public SecureString Password
        {
            get { return PasswordBox.SecurePassword; }
            // PasswordBox.Password takes a plain string, so the SecureString is converted through
            // NetworkCredential; RepeatPassword's setter does the same.
            set { PasswordBox.Password = new NetworkCredential(string.Empty, value).Password; }
        }

        public SecureString RepeatPassword
        {
            get { return RepeatPasswordBox.SecurePassword; }
            set { RepeatPasswordBox.Password = new NetworkCredential(string.Empty, value).Password; }
        }
    }
}
