using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// The clash journal settings window of a new or an edited journal.
    /// </summary>
    public class JournalSettingsViewModel : PropertyChangedBase
    {
        private readonly JournalItem _journal;
        private readonly bool _newJournal;

        public JournalSettingsViewModel(JournalItem journal, Guid coordinationModelId, IDialogService dialogService, IObjectsRepository repository,
            ICollisionsJournalsService collisionsJournalsService, ISearchSetTabNavigationService searchSetTabNavigationService, bool newJournal)
        {
            _journal = journal;
            _newJournal = newJournal;
        }

        /// <summary>
        /// The window's title.
        /// </summary>
        public override string ToString()
        {
            return _newJournal ? Resources.CreateJournal : $"{Resources.EditJournal}: {_journal.Name}";
        }
    }
}
