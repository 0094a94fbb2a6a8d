/*
 * Declares reading and replacing a single IADAttributesMapping object.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IADAttributesMappingManager
    {
        void SetADAttributesMapping(IADAttributesMapping iadAttributesMapping);
        IADAttributesMapping GetADAttributesMapping(); 
    }
}
