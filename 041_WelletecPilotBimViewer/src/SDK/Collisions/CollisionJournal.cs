/*
 * Presents one repository object, found by its journal id, as a collision journal. The constructor
 * subscribes to that object. The first update marks the journal loaded and raises Loaded.
 * LoadCollisions takes the latest object received, merges collision files newer than the cached
 * revision into the journal's local database, and wraps each stored result as a Collision. Callers
 * must wait for Loaded before calling LoadCollisions, because until the first update there is no
 * stored object to read. Dispose ends the subscription.
 */
using Welletec.Pilot.Bim.DataProvider.Data;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.CollisionJournal;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

namespace Welletec.Pilot.BimViewer.SDK.Collisions
{
    public class CollisionJournal : ICollisionJournal, IDisposable
    {
        private readonly IObjectsRepository _repository;
        private IDataObject _journal;
        private IDisposable _journalSubscription;
        private readonly CollisionsJournalDatabaseProvider _collisionsDatabaseProvider;
        private readonly CollisionDetectorFolderProvider _collisionDetectorFolderProvider;

        public CollisionJournal(IObjectsRepository repository, IFileProvider fileProvider, Guid journalId)
        {
            _repository = repository;
            JournalId = journalId;
            _collisionsDatabaseProvider = new CollisionsJournalDatabaseProvider();
            _collisionDetectorFolderProvider = new CollisionDetectorFolderProvider(fileProvider);
            // Init runs after JournalId is assigned, because the subscription is made by that id.
            Init();
        }

        public bool IsLoaded { get; private set; }

        public Guid JournalId { get; }

        /// <summary>
        /// A handler added after the journal has loaded is called at once, so a late subscriber
        /// still gets the single Loaded notification.
        /// </summary>
        event EventHandler ICollisionJournal.Loaded
        {
            add
            {
                Loaded += value;
                if (IsLoaded)
                    value(this, EventArgs.Empty);
            }
            remove
            {
                Loaded -= value;
            }
        }

        private event EventHandler Loaded;

        private void Init()
        {
            IObservable<IDataObject> observable = _repository.SubscribeObjects(new[] { JournalId });
            _journalSubscription = observable.Subscribe(OnJournalUpdated);
        }

        /// <summary>
        /// Every update replaces the stored object, so LoadCollisions reads the newest one, but
        /// Loaded is raised only for the first update.
        /// </summary>
        private void OnJournalUpdated(IDataObject journal)
        {
            _journal = journal;
            if (IsLoaded)
                return;
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finds the journal's cache folder by id and reads the revision the cache already holds.
        /// It then fetches collision files past that revision, merges them into the folder's
        /// database, and queries every result with a default JournalRequest.
        /// </summary>
        private Welletec.Pilot.BimUtils.ICollisionResults GetCollisionResults(IDataObject journal)
        {
            var journalFolder = _collisionDetectorFolderProvider.GetJournalCache(journal.Id);
            var lastCacheRevision = _collisionsDatabaseProvider.GetCollisionJournalCacheRevision(journalFolder);
            var files = _collisionDetectorFolderProvider.GetCollisionFiles(journal, lastCacheRevision, false);
            _collisionsDatabaseProvider.MergeJournalFile(journalFolder, files);
            return _collisionsDatabaseProvider.GetCollisionResults(journalFolder, new JournalRequest());
        }

        /// <summary>
        /// Each call repeats the merge and builds a new list, so results reflect files that arrived
        /// since the last call.
        /// </summary>
        public IReadOnlyCollection<ICollision> LoadCollisions()
        {
            return GetCollisionResults(_journal).Select(collision => new Collision(collision)).ToList();
        }

        public void Dispose()
        {
            _journalSubscription.Dispose();
        }
    }
}
