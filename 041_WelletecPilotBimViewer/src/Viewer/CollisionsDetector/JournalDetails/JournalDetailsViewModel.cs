using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JournalRequest = Welletec.Pilot.BimUtils.CollisionDetector.JournalRequest;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails
{
    /// <summary>
    /// The open clash journal's issues panel: the journal's collisions, read from the journals service.
    /// </summary>
    public class JournalDetailsViewModel : PropertyChangedBase, IDisposable
    {
        private readonly ICollisionsJournalsService _collisionsJournalsService;
        private IReadOnlyList<IssueItem> _issues = new List<IssueItem>();

        public JournalDetailsViewModel(JournalItem journal, IObjectsRepository repository, IUpdateDataService updateDataService,
            ISecurityService securityService, IMainViewModel mainViewModel, IDialogService dialogService, CollisionsDetectorViewModel host,
            ICollisionsJournalsService collisionsJournalsService, ITransitionManager transitionManager)
        {
            Journal = journal;
            _collisionsJournalsService = collisionsJournalsService;
            ReloadIssuesAsync(false);
        }

        public JournalItem Journal { get; }

        /// <summary>
        /// The journal's issues, as the last read found them.
        /// </summary>
        public IReadOnlyList<IssueItem> Issues => _issues;

        /// <summary>
        /// A run's new results reach the journal's files, so the issues are read again.
        /// </summary>
        public void OnJournalUpdated(IDataObject journal)
        {
            ReloadIssuesAsync(false);
        }

        /// <summary>
        /// discardHighlighting drops the highlights of the issues read before.
        /// </summary>
        public async Task ReloadIssuesAsync(bool discardHighlighting)
        {
            if (discardHighlighting)
                DiscardHighlightCollisions();

            var results = await _collisionsJournalsService.GetCollisionResults(Journal.Source, new JournalRequest());
            // Filled from the collision as IssueItem.Update does, but for its state: no host gives the issues' states.
            _issues = results.Select(c => new IssueItem(null, c.Id, c.FirstElementId, c.SecondElementId)
            {
                Date = c.DateUtc, Counter = c.Counter, Volume = c.Volume, FirstNodeType = c.FirstType, SecondNodeType = c.SecondType,
                FirstModelPartRef = c.FirstModelPartReference, SecondModelPartRef = c.SecondModelPartReference,
                Mesh = new CollisionMesh(c.Mesh, c.Transformation)
            }).ToList();
            NotifyOfPropertyChange(nameof(Issues));
        }

        public void DiscardHighlightCollisions()
        {
            _collisionsJournalsService.DiscardHighlightCollisions(_issues);
        }

        public void Dispose()
        {
            DiscardHighlightCollisions();
        }
    }
}
