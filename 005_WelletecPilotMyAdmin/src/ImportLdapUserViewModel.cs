/*
 * Finds LDAP users through the domains provider and wraps each one in an LdapUserViewModel for the
 * dialog. SearchCommand runs SearchAsync, which replaces Users with a fresh list on success and
 * sets Error either way. The view's selection flows in through SelectedUsers, and
 * ImportSelectedAsync only forwards to the subclass's Submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The LDAP import dialog (ImportLdapUserView): the LDAP users the search request finds, and
    /// the ones selected, which the subclass imports in Submit.
    /// </summary>
    internal abstract class ImportLdapUserViewModel : PropertyChangedBase
    {
        protected readonly IDomainsProvider _domainsProvider;
        protected IEnumerable<LdapUserViewModel> _selectedUsers = Enumerable.Empty<LdapUserViewModel>();
        private List<LdapUserViewModel> _users = new List<LdapUserViewModel>();
        private string _searchRequest;
        private string _error;

        protected ImportLdapUserViewModel(IDomainsProvider domainsProvider)
        {
            _domainsProvider = domainsProvider;
            // SearchAsync catches every exception itself, so this async lambda never lets a search
            // failure escape the command.
            SearchCommand = new DelegateCommand(async () => await SearchAsync());
        }

        public ICommand SearchCommand { get; }

        public string SearchRequest
        {
            get { return _searchRequest; }
            set
            {
                _searchRequest = value;
                NotifyOfPropertyChange(nameof(SearchRequest));
            }
        }

        public List<LdapUserViewModel> Users
        {
            get { return _users; }
            private set
            {
                _users = value;
                NotifyOfPropertyChange(nameof(Users));
            }
        }

        public IEnumerable<LdapUserViewModel> SelectedUsers
        {
            get { return _selectedUsers; }
            set
            {
                // A null selection from the view becomes an empty sequence, so readers never see
                // null.
                _selectedUsers = value ?? Enumerable.Empty<LdapUserViewModel>();
                NotifyOfPropertyChange(nameof(SelectedUsers));
            }
        }

        /// <summary>
        /// Why the last search failed; null when it went through.
        /// </summary>
        public string Error
        {
            get { return _error; }
            private set
            {
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Imports the selected users; a failure comes back to the caller.
        /// </summary>
        public Task ImportSelectedAsync()
        {
            return Submit();
        }

        protected abstract Task Submit();

        private async Task SearchAsync()
        {
            try
            {
                // A null request is sent as an empty string.
                var users = await _domainsProvider.FindLdapUsersAsync(SearchRequest ?? string.Empty);
                Users = users.Select(x => new LdapUserViewModel(x)).ToList();
                Error = null;
            }
            catch (Exception e)
            {
                // On failure Users keeps the previous results, and only Error changes.
                Error = e.Message;
            }
        }
    }
}
