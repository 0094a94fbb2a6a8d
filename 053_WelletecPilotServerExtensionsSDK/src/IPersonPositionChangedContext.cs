/*
 * Context for a person-on-position change, exposing that single data record.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IPersonPositionChangedContext : IBaseEventContext
    {
        INPersonOnPositionData PersonOnPositionData { get; }
    }
}
