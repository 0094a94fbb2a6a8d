/*
 * Gets and sets the attribute mapping in use, and takes part in startup initialization.
 */
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Core
{
    public interface IADAttributesMappingManager : IStartupInitializable
    {
        void SetADAttributesMapping(IADAttributesMapping iadAttributesMapping);
        IADAttributesMapping GetADAttributesMapping();
    }
}
