/*
 * Fills in the state of every stored object, reading objects in batches of 10000 and writing each
 * one back. Deleted objects get the DeletedWOBackup state. Objects in the recycle bin get the
 * state, person, position and date that S20170310.GetState derives for them.
 */
using System;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170401 : DatabaseUpdateScript
    {
        private const int LIMIT = 10000;

        public override int PragmaToVersion => 20170401;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await SetStateAsync(connection);
        }

        private static async Task SetStateAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();

            using (var storage = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var dObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT))
                {
                    if (dObject.IsDeleted)
                        dObject.StateInfo.State = ObjectState.DeletedWOBackup;
                    // This check runs after the deleted check, so an object that is both deleted
                    // and in the recycle bin ends with the recycle bin state.
                    if (dObject.IsInRecycleBin)
                    {
                        var state = S20170310.GetState(dObject);
                        dObject.StateInfo.SetState(state.State, state.PersonId, state.PositionId, state.Date);
                    }
                    // Every enumerated object is saved, including ones that neither check changed.
                    await objectUpdater.UpdateAsync(dObject);
                }
            }
        }

        /// <summary>
        /// Maps the two lock states to the object states of the same name; any other value throws.
        /// </summary>
        private static ObjectState GetState(LockState lockState)
        {
            switch (lockState)
            {
                case LockState.DisabledToCheckIn:
                    return ObjectState.DisabledToCheckIn;
                case LockState.DisabledToEdit:
                    return ObjectState.DisabledToEdit;
                default:
                    throw new Exception("Incorrect lock state");
            }
        }
    }
}
