using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Authentication
{
    /// <summary>
    /// Checks a person's password against the hash stored with the person in the database.
    /// </summary>
    internal class PersonPasswordValidator : IValidatePassword<INPerson>
    {
        private readonly IServerStorageReader _reader;

        public PersonPasswordValidator(IServerStorageReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public async Task<bool> ValidateAsync(INPerson user, string password)
        {
            // Read by id: several people, deleted ones among them, may share a login.
            var (_, passwordHash) = await _reader.LoadPersonAsync(user.Id);
            if (string.IsNullOrEmpty(passwordHash))
                return false;
            return PasswordEx.VerifyHash(password, passwordHash);
        }
    }
}
