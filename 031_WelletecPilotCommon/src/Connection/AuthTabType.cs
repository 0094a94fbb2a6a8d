/*
 * Kinds of authentication tab: none, Pilot or OIDC.
 */
namespace Welletec.Pilot.Common.Connection
{
    public enum AuthTabType
    {
        None,
        Pilot,
        Oidc
    }
}
