using System.Security;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Installer.Dialogs.Views;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The connection settings window; it holds the user's password box (a PasswordBox cannot be
    /// bound), and its proxy part holds the proxy's.
    /// </summary>
    public partial class ConnectDialogView : IPasswordHolder
    {
        public ConnectDialogView()
        {
            InitializeComponent();
            pbPassword.PasswordChanged += (s, e) => (DataContext as ConnectDialogViewModel)?.ValidateSettings();
        }

        public SecureString Password
        {
            get { return pbPassword.SecurePassword; }
            set { pbPassword.Password = value.ConvertToUnsecureString(); }
        }

        public SecureString RepeatPassword { get; set; }
    }
}
