/*
 * Tells whether the external search service can be used.
 */
using System.ServiceModel.Description;

namespace Welletec.Pilot.Server
{
    internal interface IServerDetector
    {
        bool IsServiceAvailable();
    }
}
