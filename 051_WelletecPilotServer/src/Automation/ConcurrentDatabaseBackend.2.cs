/*
 * A database backend that refuses objects changed after a given change number, so automation
 * working from the state at lastChange fails rather than reading newer data. Both object getters
 * pass their result through Validate.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Automation
{
    class ConcurrentDatabaseBackend : DatabaseBackend
    {
        private readonly long _lastChange;
        public ConcurrentDatabaseBackend(IDatabase database, INPerson currentPerson, IFileStorageHandler fileStorageHandler, long lastChange)
            : base(database, currentPerson, fileStorageHandler)
        {
            _lastChange = lastChange;
        }

        public override async Task<INObject> GetObjectAsync(Guid id)
        {
            var obj = await base.GetObjectAsync(id);
            Validate(obj);
            return obj;
        }

        public override INObject GetObject(Guid id)
        {
            var obj = base.GetObject(id);
            Validate(obj);
            return obj;
        }

        private void Validate(INObject obj)
        {
            // A missing object (null) is returned without a check.
            if (obj != null)
            {
                // The comparison is strict: with _lastChange 100, an object at 100 passes and one
                // at 101 throws.
                if (obj.LastChange > _lastChange)
                {
                    throw new ConcurrentObjectChangeException();
                }
            }
        }
    }
}
