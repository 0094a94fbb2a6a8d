/*
 * A flags enum, so modes combine bitwise; All is 15, the union of four modes.
 */
using System;

namespace Welletec.Pilot.Common.Connection
{
    [Flags]
    public enum AuthenticationMode
    {
        None = 0,

        Pilot = 1,

        Ldap = 2,

        Ad = 4,

        Oidc = 8,

        All = Pilot | Ldap | Ad | Oidc,
    }
}
