/*
 * Adds the acting person and a batch object lookup to the base backend, making it usable as a
 * modifier backend.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Automation
{
    class DatabaseBackend : DatabaseBackendBase, IModifierBackend
    {
        private readonly INPerson _currentPerson;

        public DatabaseBackend(IDatabase database, INPerson currentPerson, IFileStorageHandler fileStorageHandler)
            : base(database, fileStorageHandler)
        {
            _currentPerson = currentPerson;
        }

        public INPerson CurrentPerson()
        {
            return _currentPerson;
        }

        /// <summary>
        /// Loads ids one by one through GetObject, keeping their order and dropping ids that return
        /// no object, so the result can be shorter than ids; the subclass's Validate still throws
        /// on a too-new object.
        /// </summary>
        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            var result = new List<INObject>();
            foreach (var id in ids)
            {
                var o = GetObject(id);
                if (o != null)
                    result.Add(o);
            }
            return result;
        }
    }
}
