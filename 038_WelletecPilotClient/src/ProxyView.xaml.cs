using System.Security;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Installer.Dialogs.Views;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The proxy part of the connection settings window; it holds the proxy's password box.
    /// </summary>
    public partial class ProxyView : IPasswordHolder
    {
        public ProxyView()
        {
            InitializeComponent();
        }

        public SecureString Password
        {
            get { return pbProxyPassword.SecurePassword; }
            set { pbProxyPassword.Password = value.ConvertToUnsecureString(); }
        }

        public SecureString RepeatPassword { get; set; }
    }
}
