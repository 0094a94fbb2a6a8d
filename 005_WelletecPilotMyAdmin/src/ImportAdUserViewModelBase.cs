/*
 * A base view model for importing Active Directory users. Construction starts loading the domain
 * list in the background. Choosing a domain clears the user list and starts a background user
 * load, and results are applied on the UI synchronization context. The selected users decide
 * whether the submit command is enabled, and subclasses supply the submit action. Pending loads
 * are tracked in a shared token list so that each new load cancels earlier ones and their late
 * results are dropped. Construction must happen on a thread with a SynchronizationContext, because
 * the continuations use TaskScheduler.FromCurrentSynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using log4net;

namespace Welletec.Pilot.MyAdmin
{
    internal abstract class ImportAdUserViewModelBase : PropertyChangedBase, ITitleProvider
    {
        private readonly IDomainsProvider _domainsProvider;
        private IEnumerable<string> _domains;
        private readonly DelegateCommand _submitCommand;
        private readonly WpfObservableRangeCollection<AdUserViewModel> _users = new WpfObservableRangeCollection<AdUserViewModel>();
        protected IEnumerable<AdUserViewModel> _selectedUsers = Enumerable.Empty<AdUserViewModel>();
        private bool _isLoading;
        protected ILog _logger = LogManager.GetLogger(typeof(ImportAdUserViewModelBase));
        /// <summary>
        /// Cancellation sources of user loads still in flight. They are added in LoadUsers and
        /// removed in each load's continuation, both on the UI context.
        /// </summary>
        private readonly List<CancellationTokenSource> _tokens = new List<CancellationTokenSource>();
        private string _selectedDomain;

        protected ImportAdUserViewModelBase(IDomainsProvider domainsProvider)
        {
            _domainsProvider = domainsProvider;
            // The Task returned by Submit is discarded, so the command does not await it.
            _submitCommand = new DelegateCommand(() => Submit(), CanSubmit);
            LoadDomains();
        }

        public IEnumerable<string> Domains
        {
            get { return _domains; }
            private set
            {
                _domains = value;
                NotifyOfPropertyChange(() => Domains);
            }
        }

        public string SelectedDomain
        {
            get { return _selectedDomain; }
            set
            {
                _selectedDomain = value;
                NotifyOfPropertyChange(() => SelectedDomain);
                // Clearing here hides the previous domain's users while the new load runs.
                Users.Clear();
                LoadUsers();
            }
        }

        public WpfObservableRangeCollection<AdUserViewModel> Users
        {
            get { return _users; }
        }

        public string Title
        {
            get { return LocalizationResources.ImportFromAdTitle; }
        }

        public IEnumerable<AdUserViewModel> SelectedUsers
        {
            get { return _selectedUsers; }
            set
            {
                _selectedUsers = value;
                NotifyOfPropertyChange(() => SelectedUsers);
                // Makes bound controls re-query CanSubmit after the selection changes.
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
        }   

        private void LoadUsers()
        {
            if (string.IsNullOrEmpty(SelectedDomain))
            {
                Users.Clear();
                return;
            }

            IsLoading = true;

            // Superseded loads still run their continuations, but those see cancellation and
            // return without touching IsLoading or Users. Only the newest load ends the loading
            // state.
            CancelAllTasks();
            var cts = new CancellationTokenSource();
            _tokens.Add(cts);
            
            Task<IEnumerable<AdUser>>.Factory.StartNew(() =>
            {
                Thread.Sleep(100);
                // SelectedDomain is read when the task runs, not when the load was started.
                return _domainsProvider.GetAdUsers(SelectedDomain);
            }, cts.Token)
            .ContinueWith(t => 
            {
                _tokens.Remove(cts);
                // Continuations run whether the task completed or was cancelled, so this flag is
                // what filters out stale loads.
                if (cts.IsCancellationRequested)
                    return;
                             
                IsLoading = false;
                SetUsers(t.Result);

                if (t.Exception != null)
                    throw t.Exception;
                            
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void CancelAllTasks()
        {
            foreach (var cts in _tokens)
                cts.Cancel();
        }

        private void SetUsers(IEnumerable<AdUser> users)
        {
            var items = users.Select(x => new AdUserViewModel(x));
            Users.ReplaceAll(items);
        }

        protected abstract Task Submit();
            
        /// <summary>
        /// Null or empty selection disables submit; one or more selected users enables it.
        /// </summary>
        private bool CanSubmit()
        {
            return _selectedUsers != null && _selectedUsers.Any();
        }

        private void LoadDomains()
        {
            Task<IEnumerable<string>>.Factory
                .StartNew(() => _domainsProvider.GetDomains())
                .ContinueWith(task =>
                    {
                        // Runs on the UI context, so Domains is set and its change notified on the
                        // UI thread.
                        if (task.Exception != null)
                            throw task.Exception;

                        Domains = task.Result;
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
