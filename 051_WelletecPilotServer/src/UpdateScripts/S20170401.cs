using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Sets each object's state: deleted objects become InRecycleBin (the old Deleted state), and objects in the recycle bin
    /// take the state returned by the core S20170310 step.
    /// </summary>
    internal class S20170401 : DatabaseUpdateScript
    {
        private const int LIMIT = 10000;

        public override int PragmaToVersion
        {
            get { return 20170401; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await SetStateAsync(connection);
        }

        private static async Task SetStateAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var storage = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT))
                {
                    if (selectedObject.IsDeleted())
                    {
                        selectedObject.StateInfo.State = ObjectState.InRecycleBin; // old ObjectState.Deleted
                    }
                    // Checked after IsDeleted, so an object that is both deleted and in the
                    // recycle bin ends with the recycle-bin state.
                    if (selectedObject.IsInRecycleBin())
                    {
                        var newState = Welletec.Pilot.Core.UpdateScripts.S20170310.GetState(selectedObject);
                        selectedObject.StateInfo.SetState(newState.State, newState.PersonId, newState.PositionId, newState.Date);
                    }
                    // Every enumerated object is written back, even when neither flag is set.
                    await objectUpdater.UpdateAsync(selectedObject);
                }
            }
        }

        private static ObjectState GetState(LockState lockState)
        {
            if (lockState == LockState.Accepted) // old LockState.Locked
                return ObjectState.Alive; // old ObjectState.Normal
            // The old LockState.Archived -> ObjectState.Archived (now Frozen) branch is dropped: no
            // copy shows the stored number of the old LockState.Archived member.
            throw new System.Exception("Incorrect lock state");
        }

    }
}
