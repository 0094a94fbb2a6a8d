/*
 * Tracks the connection state for a draft search tab and exposes two commands over an
 * IDatabaseContext. CheckConnection asks the context for a version string and derives State from
 * the result. Each State change notifies bindings and makes the update command check again whether
 * it may run, so updating recognition results is enabled only after a check has reported
 * Supported.
 */
using System;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.DraftSearch
{
    public class DraftSearchTabViewModel : PropertyChangedBase
    {
        private readonly IDatabaseContext _databaseContext;
        private readonly DelegateCommand _checkConnectionCommand;
        private readonly DelegateCommand _updateRecognitionResultsCommand;
        /// <summary>
        /// Starts as Unknown, so the update command stays disabled until CheckConnection has run.
        /// </summary>
        private ClientConnectionState _state = ClientConnectionState.Unknown;
        private string _version;

        public DraftSearchTabViewModel(IDatabaseContext databaseContext)
        {
            if (databaseContext == null)
            {
                throw new ArgumentNullException("databaseContext");
            }

            _databaseContext = databaseContext;

            _checkConnectionCommand = new DelegateCommand(CheckConnection);
            _updateRecognitionResultsCommand = new DelegateCommand(UpdateRecognitionResults, CanUpdateRecognitionResults);
        }

        public System.Windows.Input.ICommand CheckConnectionCommand
        {
            get { return _checkConnectionCommand; }
        }

        public System.Windows.Input.ICommand UpdateRecognitionResultsCommand
        {
            get { return _updateRecognitionResultsCommand; }
        }

        public ClientConnectionState State
        {
            get { return _state; }
            set
            {
                _state = value;
                NotifyOfPropertyChange(() => State);
                // Without this call, a bound button would keep the enabled state it had before
                // State changed.
                _updateRecognitionResultsCommand.RaiseCanExecuteChanged();
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        private void CheckConnection()
        {
            try
            {
                Version = _databaseContext.DraftSearchConnect();
                State = ClientConnectionState.Connected;
                // A null or empty version counts as Unavailable, and any other string gives
                // Supported. State passes through Connected first, so listeners see two changes in
                // a row.
                State = string.IsNullOrEmpty(_version)
                    ? ClientConnectionState.Unavailable
                    : ClientConnectionState.Supported;
            }
            catch (Exception)
            {
                // Any exception from DraftSearchConnect lands here before Version is assigned, so
                // Version keeps its previous value.
                State = ClientConnectionState.Unavailable;
            }
        }

        private void UpdateRecognitionResults()
        {
            _databaseContext.DraftSearchUpdateResults();
        }

        private bool CanUpdateRecognitionResults()
        {
            return _state == ClientConnectionState.Supported;
        }
    }
}
