/*
 * Stands in for IWindowsAuth where Windows authentication is unavailable, so each call fails at
 * runtime instead of at startup.
 */
namespace Welletec.Pilot.Server.Auth;

/// <summary>
/// На не-Windows платформе AD-аутентификация недоступна — методы бросают
/// NotSupportedException.
/// </summary>
public class WindowsAuthNotSupported : IWindowsAuth
{
    public string Auth(string login, string password)
    {
        throw new NotSupportedException("Active Directory authentication is not supported on this platform");
    }

    public IKerberosContext CreateKerberosContext()
    {
        throw new NotSupportedException("Active Directory authentication is not supported on this platform");
    }
}
