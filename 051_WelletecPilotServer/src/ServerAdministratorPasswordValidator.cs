using System.Threading.Tasks;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Authentication
{
    /// <summary>
    /// Checks a server administrator's password against the hash kept in the server
    /// configuration.
    /// </summary>
    internal class ServerAdministratorPasswordValidator : IValidatePassword<IAdministrator>
    {
        public Task<bool> ValidateAsync(IAdministrator user, string password)
        {
            if (user == null || string.IsNullOrEmpty(user.PasswordHash))
                return Task.FromResult(false);
            return Task.FromResult(PasswordEx.VerifyHash(password, user.PasswordHash));
        }
    }
}
