using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Data;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The connection view of 006's ConnectionViewController while the client has no main window:
    // the connection's state and errors are written to the output. The Linux client has no updater,
    // so an update check or panel is only reported.
    internal class ConsoleConnectionView : IConnectionView
    {
        private readonly LinuxContextWrapper _context;
        private readonly IAuthorisationRequest _authorisationRequest;
        private ClientConnectionState _state;

        public ConsoleConnectionView(LinuxContextWrapper context, IAuthorisationRequest authorisationRequest)
        {
            _context = context;
            _authorisationRequest = authorisationRequest;
        }

        public ClientConnectionState ClientConnectionState
        {
            get => _state;
            set
            {
                if (_state != value)
                    Console.WriteLine($"Connection: {value}");
                _state = value;
            }
        }

        public string ConnectionStateText { set { } }
        public string ServerUrlText { set { } }

        public string ConnectionErrorText
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                    Console.Error.WriteLine($"Error: {value}");
            }
        }

        public string LicenseErrorText { set { } }
        public Exception Error { set { } }

        public void CheatedLicense() => Console.Error.WriteLine("Error: the server's licence is not valid");
        public void CheckClientIsUpToDate() => Console.Error.WriteLine("Error: the client's version does not match the server's");
        public void ForceOfflineMode() => _context.ForceOffline();
        public void HideUpdatePanel() { }
        public void RequestAuth() => _authorisationRequest.RequestAuth();
    }
}
