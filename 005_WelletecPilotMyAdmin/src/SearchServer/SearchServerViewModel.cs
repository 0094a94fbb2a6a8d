/*
 * Holds the state shown for one search service and runs its Connect and Index commands, whose
 * availability the subclass decides through CanConnect and CanIndex. Setting State or
 * IndexedPercent re-evaluates both commands, so the buttons follow every change, and the subclass
 * reports index progress through IndexedPercent. _canIndex is cleared when indexing starts and set
 * again when the reported progress reaches 100; it is left for subclasses to read.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.MyAdmin.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.SearchServer
{
    /// <summary>
    /// A search service of an opened database as the database's search page shows it: its state,
    /// the text of its connection, the progress of its index; Connect asks the service for its
    /// connection, Index rebuilds the index (not again until the running one reaches 100%).
    /// </summary>
    public abstract class SearchServerViewModel : PropertyChangedBase
    {
        protected readonly IDatabaseContext _databaseContext;
        /// <summary>
        /// Starts true; Index clears it, and IndexedPercent sets it again at 100 or more.
        /// </summary>
        protected bool _canIndex = true;
        private readonly DelegateCommand _connectCommand;
        private readonly DelegateCommand _indexCommand;
        private AvailabilityState _state;
        private int _indexedPercent;
        private string _connectionText;

        protected SearchServerViewModel(IDatabaseContext databaseContext, IAdminContextOwner adminContext)
        {
            _databaseContext = databaseContext;
            _connectCommand = new DelegateCommand(Connect, () => CanConnect());
            _indexCommand = new DelegateCommand(Index, () => CanIndex());
        }

        public abstract string Title { get; }

        public abstract SuperTooltip FeatureSuperTooltip { get; }

        public abstract SuperTooltip IndexCommandSuperTooltip { get; }

        public abstract string InternalTitle { get; }

        public virtual bool IsEnterpriseFeature
        {
            get { return false; }
        }

        public AvailabilityState State
        {
            get { return _state; }
            protected set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
                RaiseCanExecuteChanged();
            }
        }

        public int IndexedPercent
        {
            get { return _indexedPercent; }
            protected set
            {
                _indexedPercent = value;
                // Any value of 100 or more, such as 100 or 120, sets _canIndex again, while 99
                // leaves it as it was.
                if (value >= 100)
                    _canIndex = true;
                NotifyOfPropertyChange(nameof(IndexedPercent));
                RaiseCanExecuteChanged();
            }
        }

        public string ConnectionText
        {
            get { return _connectionText; }
            private set
            {
                _connectionText = value;
                NotifyOfPropertyChange(nameof(ConnectionText));
            }
        }

        public ICommand ConnectCommand => _connectCommand;

        public ICommand IndexCommand => _indexCommand;

        protected abstract string SearchConnect();

        protected abstract bool CanIndex();

        protected abstract bool CanConnect();

        protected virtual void Index()
        {
            // The flag is cleared before IndexedPercent is set because that setter raises the
            // can-execute change, and the commands must see the cleared flag; progress restarts at
            // 0.
            _canIndex = false;
            IndexedPercent = 0;
        }

        private void Connect()
        {
            // Connecting is set first, so both commands are re-evaluated before the call, which
            // runs on the caller's thread.
            State = AvailabilityState.Connecting;
            try
            {
                ConnectionText = SearchConnect();
                State = AvailabilityState.Connected;
            }
            catch (Exception e)
            {
                // A failure replaces the connection text with the exception's message and leaves
                // State at Error.
                ConnectionText = e.Message;
                State = AvailabilityState.Error;
            }
        }

        private void RaiseCanExecuteChanged()
        {
            _connectCommand.RaiseCanExecuteChanged();
            _indexCommand.RaiseCanExecuteChanged();
        }
    }
}
