/*
 * Chooses the protector by operating system at each call: Windows gets the DPAPI-based one, and
 * every other platform gets the Data Protection one.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Common.DataProtection
{
    class ProtectorFactory : IProtectorFactory
    {
        public IProtector GetDataProtector()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new WindowsDataProtector()
                : new LinuxDataProtector();
        }
    }
}
