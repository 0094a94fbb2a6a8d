/*
 * One numerator from a parsed declaration: display name, configuration and a deferred-registration
 * flag.
 */
namespace Welletec.Pilot.SDK
{
    public interface INumeratorInfo
    {
        string DisplayName { get; }
        string Configuration { get; }
        bool IsDeferredRegistration { get; }
    }
}
