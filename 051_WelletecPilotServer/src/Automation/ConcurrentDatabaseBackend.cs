/*
 * DatabaseBackend variant that rejects objects modified after a given change number. Both read
 * paths compare LastChange with the value given at construction, and null results pass through.
 * Example: with lastChange 100, an object at 100 is returned and one at 101 throws
 * ConcurrentObjectChangeException.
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
            // base.GetObject calls the virtual GetObjectAsync, so this override already checks the
            // object on that path as well.
            var obj = base.GetObject(id);
            Validate(obj);
            return obj;
        }

        private void Validate(INObject obj)
        {
            if(obj != null && obj.LastChange > _lastChange)
                throw new ConcurrentObjectChangeException();
        }
    }
}
