/*
 * Treats the search service as available only when the process runs on Windows.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Server
{
    internal class DraftSearcherServerDetector : IServerDetector
    {
        public bool IsServiceAvailable()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }
    }
}
