/*
 * Authentication event context: the shared base event fields plus one message text.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IAuthenticationContext : IBaseEventContext
    {
        string Message { get; }
    }
}
