// Stand-in for System.Configuration.Install.Installer of .NET Framework (not available on .NET):
// the base of the installers that installutil runs. Here nothing runs them; they only hold their
// settings and their nested installers.
using System.ComponentModel;

namespace System.Configuration.Install
{
    public class Installer : Component
    {
        public InstallerCollection Installers { get; } = new InstallerCollection();
    }
}
