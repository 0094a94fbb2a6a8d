using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The Active Directory import dialog (ImportAdUserView): the server's domains, the users of
    /// the domain selected, and the ones selected, which the subclass imports in Submit. A failed
    /// load goes to the exception listener.
    /// </summary>
    internal abstract class ImportAdUserViewModel : PropertyChangedBase
    {
        private readonly IDomainsProvider _domainsProvider;
        private readonly IExceptionListener _exceptionListener;
        protected IEnumerable<AdUserViewModel> _selectedUsers = Enumerable.Empty<AdUserViewModel>();
        protected ILog _logger = LogManager.GetLogger(typeof(ImportAdUserViewModel));
        private IEnumerable<string> _domains = Enumerable.Empty<string>();
        private List<AdUserViewModel> _users = new List<AdUserViewModel>();
        private string _selectedDomain;

        protected ImportAdUserViewModel(IDomainsProvider domainsProvider, IExceptionListener exceptionListener)
        {
            _domainsProvider = domainsProvider;
            _exceptionListener = exceptionListener;
            LoadDomains();
        }

        public IEnumerable<string> Domains
        {
            get { return _domains; }
            private set
            {
                _domains = value;
                NotifyOfPropertyChange(nameof(Domains));
            }
        }

        public string SelectedDomain
        {
            get { return _selectedDomain; }
            set
            {
                _selectedDomain = value;
                NotifyOfPropertyChange(nameof(SelectedDomain));
                LoadUsers();
            }
        }

        public List<AdUserViewModel> Users
        {
            get { return _users; }
            private set
            {
                _users = value;
                NotifyOfPropertyChange(nameof(Users));
            }
        }

        public IEnumerable<AdUserViewModel> SelectedUsers
        {
            get { return _selectedUsers; }
            set
            {
                _selectedUsers = value ?? Enumerable.Empty<AdUserViewModel>();
                NotifyOfPropertyChange(nameof(SelectedUsers));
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

        private async void LoadDomains()
        {
            try
            {
                Domains = await Task.Run(() => _domainsProvider.GetDomains().ToList());
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
        }

        private async void LoadUsers()
        {
            var domain = SelectedDomain;
            Users = new List<AdUserViewModel>();
            if (string.IsNullOrEmpty(domain))
                return;
            try
            {
                var users = await Task.Run(() => _domainsProvider.GetAdUsers(domain).ToList());
                // Only the domain still selected fills the list.
                if (domain == SelectedDomain)
                    Users = users.Select(x => new AdUserViewModel(x)).ToList();
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
        }
    }
}
