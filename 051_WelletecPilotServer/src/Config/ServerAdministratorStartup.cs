/*
 * Carries the login, password and display name given for a server administrator at startup.
 */
namespace Welletec.Pilot.Server.Config
{
    public class ServerAdministratorStartup
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
    }
}
