/*
 * Declares a Windows login check that takes a login and password and returns a string.
 */
namespace Welletec.Pilot.Server
{
    public interface IWindowsAuth
    {
        string Auth(string login, string password);
    }
}
