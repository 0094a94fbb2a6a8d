// Stand-in for System.Configuration.Install.InstallerCollection of .NET Framework: the nested
// installers of an Installer.
using System.Collections.ObjectModel;

namespace System.Configuration.Install
{
    public class InstallerCollection : Collection<Installer>
    {
    }
}
