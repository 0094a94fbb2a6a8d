using System;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Data;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // 006's ApplicationViewModel as the connection view of ConnectionViewController, the client having
    // no main window: the connection's state and errors are also written to the output. The Linux client
    // has no updater, so an update check is only reported. One view serves every connection: the
    // context is the client's current one.
    internal class ConsoleConnectionView : ApplicationViewModel
    {
        private readonly Func<LinuxContextWrapper> _context;

        public ConsoleConnectionView(Func<LinuxContextWrapper> context, ISupportExit supportExit, IAuthorisationRequest authorisationRequest)
            : base(supportExit, authorisationRequest)
        {
            _context = context;
        }

        public override ClientConnectionState ClientConnectionState
        {
            get => base.ClientConnectionState;
            set
            {
                if (base.ClientConnectionState != value)
                    Console.WriteLine($"Connection: {value}");
                base.ClientConnectionState = value;
            }
        }

        public override string ConnectionErrorText
        {
            get => base.ConnectionErrorText;
            set
            {
                if (!string.IsNullOrEmpty(value))
                    Console.Error.WriteLine($"Error: {value}");
                base.ConnectionErrorText = value;
            }
        }

        public override void CheatedLicense() => Console.Error.WriteLine("Error: the server's licence is not valid");
        public override void CheckClientIsUpToDate() => Console.Error.WriteLine("Error: the client's version does not match the server's");
        public override void ForceOfflineMode() => _context().ForceOffline();
    }
}
