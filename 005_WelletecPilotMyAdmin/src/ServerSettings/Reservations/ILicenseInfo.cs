using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server's licences as MyAdmin last read them, and the notice that they were read again.
    /// </summary>
    public interface ILicenseInfo
    {
        ObservableCollection<LicenseDataEx> LicenseList { get; }

        event EventHandler<LicenseEventArgs> LicenseInfoChanged;
    }

    /// <summary>
    /// The server's licences were read again.
    /// </summary>
    public class LicenseEventArgs : EventArgs
    {
    }
}
