/*
 * Imports each selected LDAP user as a server administrator by looking the user up again by login,
 * building a record with a new id and creating it on the server. Each created record is also kept
 * in a list that callers can read afterwards.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;

namespace Welletec.Pilot.MyAdmin
{
    internal class ImportLdapUserAsAdministratorViewModel: ImportLdapUserViewModel
    {
        private readonly IServerAdministrator _serverAdministrator;
        /// <summary>
        /// Holds only administrators whose creation call returned without throwing, in selection
        /// order.
        /// </summary>
        private readonly IList<DServerAdministrator> _importedAdministrators = new List<DServerAdministrator>();
        public ImportLdapUserAsAdministratorViewModel(IServerAdministrator domainsProvider) : base(domainsProvider)
        {
            _serverAdministrator = domainsProvider;
        }

        public IEnumerable<DServerAdministrator> ImportedAdministrators => _importedAdministrators;

        protected override async Task Submit()
        {
            foreach (var selectedUser in _selectedUsers)
            {
                try
                {
                    var ldapUser = await _domainsProvider.GetLdapUserAsync(selectedUser.User.UidLogin);
                    // A user the lookup cannot find is skipped silently rather than failing the
                    // import.
                    if (ldapUser == null)
                        continue;

                    // Casting -1 sets every bit of the enum's underlying integer.
                    var admin = new DServerAdministrator
                    {
                        DisplayName = ldapUser.FullName,
                        Login = ldapUser.UidLogin,
                        UidDn = ldapUser.UidDn,
                        Email = ldapUser.Email,
                        Phone = ldapUser.Phone,
                        Id = System.Guid.NewGuid(),
                        Access = unchecked((AdminAccess)(-1)),
                    };
                    _serverAdministrator.CreateServerAdministrator(admin, null);
                    _importedAdministrators.Add(admin);
                }
                catch (System.Exception ex)
                {
                    // Users before the failing one stay created and listed, and later ones are not
                    // attempted.
                    throw new PilotException(ex.Message, Resources.ImportFromLdapTitle);
                }
            }
        }
    }
}
