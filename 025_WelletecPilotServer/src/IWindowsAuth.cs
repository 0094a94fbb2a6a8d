/*
 * Checks a Windows login and password, and creates Kerberos contexts.
 */
namespace Welletec.Pilot.Server
{
    public interface IWindowsAuth
    {
        string Auth(string login, string password);
        IKerberosContext CreateKerberosContext();
    }
}
