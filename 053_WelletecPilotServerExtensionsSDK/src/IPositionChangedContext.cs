/*
 * Position change context that exposes two org unit values, Created and Updated.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IPositionChangedContext : IBaseEventContext
    {
        INOrganisationUnit Created { get; }
        
        INOrganisationUnit Updated { get; }
    }
}
