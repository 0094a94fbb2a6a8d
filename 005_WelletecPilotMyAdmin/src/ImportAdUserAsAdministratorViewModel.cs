/*
 * Turns the domain users picked in the inherited import view into server administrators. For each
 * selected user it looks the account up by SID in the selected domain and skips users who are not
 * found. For each user it finds, it creates an administrator with full access and a new id and
 * records it in ImportedAdministrators. The first exception ends the loop and is returned as a
 * faulted task that carries the message as a PilotException. Administrators created before the
 * failure stay created and listed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    class ImportAdUserAsAdministratorViewModel : ImportAdUserViewModel
    {
        private readonly IServerAdministrator _serverAdministrator;
        /// <summary>
        /// Gets an entry only after its create call returns, so it lists exactly the administrators
        /// that were created.
        /// </summary>
        private readonly IList<DServerAdministrator> _importedAdministrators = new List<DServerAdministrator>();

        public ImportAdUserAsAdministratorViewModel(IServerAdministrator serverAdministrator)
            : base(serverAdministrator, new ExceptionListener())
        {
            _serverAdministrator = serverAdministrator;
        }

        public IEnumerable<DServerAdministrator> ImportedAdministrators => _importedAdministrators;

        protected override Task Submit()
        {
            foreach (var selectedUser in _selectedUsers)
            {
                try
                {
                    var domainUser = _serverAdministrator.GetAdUser(selectedUser.User.Sid, SelectedDomain);

                    _logger.Debug($"Domain user  - {domainUser}");

                    // A missing domain user is skipped silently and is not treated as an error.
                    if (domainUser == null)
                    {
                        continue;
                    }

                    _logger.Debug($"Domain user sid {domainUser.Sid}");
                    _logger.Debug($"Domain user DisplayName {domainUser.FullName}");
                    _logger.Debug($"Domain user Name {domainUser.Name}");

                    // The display name comes from the domain user's FullName. Every imported
                    // administrator gets Full access and a freshly generated id.
                    var administrator = new DServerAdministrator
                    {
                        DisplayName = domainUser.FullName,
                        Login = domainUser.Name,
                        Sid = domainUser.Sid,
                        Email = domainUser.Email,
                        Phone = domainUser.Phone,
                        Id = Guid.NewGuid(),
                        Access = AdminAccess.Full
                    };

                    _serverAdministrator.CreateServerAdministrator(administrator, null);
                    _importedAdministrators.Add(administrator);

                    _logger.Debug("The user from AD successfully added");
                }
                catch (Exception exception)
                {
                    // Returned instead of thrown, so the caller sees the failure through the task.
                    // Users after this one are not processed.
                    return Task.FromException(new PilotException(exception.Message, Properties.Resources.ImportFromAdTitle));
                }
            }

            // All the work above runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
