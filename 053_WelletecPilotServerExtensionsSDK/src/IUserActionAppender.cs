/*
 * Turns any base event context into a string, given a modifier backend.
 */
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IUserActionAppender
    {
        string ProcessEvent(IModifierBackend backend, IBaseEventContext context);
    }
}
