/*
 * Signing state relative to the current user; None is the zero default value.
 */
namespace Welletec.Pilot.Client.Signature
{
    public enum SigningProgressKind
    {
        None,
        RequireCurrentUserSign,
        ContainsCurrenUserSign
    }
}
