/*
 * LDAP connection settings that can be cloned; the password is read through GetPassword, not a
 * property.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface ILdapServer : IClonableTo<ILdapServer>
    {
        string Url { get; }
        string UserId { get; }
        bool EnableSsl { get; }
        string SslThumbprint { get; }
        bool UseVlv { get; }
        Parameters Parameters { get; }

        string GetPassword();
    }
}
