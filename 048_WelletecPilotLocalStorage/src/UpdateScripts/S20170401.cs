/*
 * Migration step for version 20170401 that rewrites the state info of stored objects and of the
 * object snapshots inside local changesets. PreUpdate loads the first current person and stops
 * when there is none. Otherwise SetStates makes two passes: objects from the batched enumeration,
 * then every local changeset. Each object goes through UpdateObj and is written back. UpdateObj
 * marks deleted objects as permanently deleted, and copies state, person, position and date into
 * recycle-bin objects from the state computed by the core S20170310 script.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20170401 : UpdateDatabaseScript
    {
        /// <summary>
        /// Passed as the limit argument to EnumerateToUpdate in the object pass.
        /// </summary>
        private const int LIMIT = 10000;
        private static DPerson _currentPerson;

        public override long Version => 20170401;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var personLoader = new CurrentPerson(connection))
            {
                _currentPerson = personLoader.Select().FirstOrDefault();
            }

            // With no current person stored, neither objects nor changesets are modified.
            if (_currentPerson == null)
                return;

            SetStates(connection);
        }

        private static void SetStates(SQLiteConnection connection)
        {
            using (var loader = new PersonFinder(connection))
            {
                using (var selector = new ObjectsAllSelectorLimit(connection))
                using (var guidsSelector = new ObjectsAllGuidsSelector(connection))
                using (var updater = new ObjectUpdater(connection))
                {
                    foreach (var obj in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT))
                    {
                        UpdateObj(obj, loader);
                        updater.Update(obj);
                    }
                }

                using (var selector = new LocalChangesetSelector(connection))
                using (var updater = new LocalChangesetUpdater(connection))
                {
                    // ToList reads every changeset before the first one is written back.
                    var cs = selector.Select().ToList();
                    foreach (var changesetData in cs)
                    {
                        foreach (var change in changesetData.Changes)
                        {
                            // Old and New are checked separately because a change may carry only
                            // one of them.
                            if (change.Old != null)
                                UpdateObj(change.Old, loader);

                            if (change.New != null)
                                UpdateObj(change.New, loader);
                        }

                        updater.Update(changesetData);
                    }
                }
            }
        }

        private static void UpdateObj(DObject selectedObject, PersonFinder personLoader)
        {
            if (selectedObject.IsDeleted())
                selectedObject.StateInfo.State = ObjectState.DeletedPermanently;

            // Both checks run in order, so an object that is deleted and also in the recycle bin
            // ends with the S20170310 state, overwriting DeletedPermanently.
            if (selectedObject.IsInRecycleBin())
            {
                var state = Welletec.Pilot.Core.UpdateScripts.S20170310.GetState(selectedObject);
                selectedObject.StateInfo.State = state.State;
                selectedObject.StateInfo.PersonId = state.PersonId;
                selectedObject.StateInfo.PositionId = state.PositionId;
                selectedObject.StateInfo.Date = state.Date;
            }
        }
    }
}
