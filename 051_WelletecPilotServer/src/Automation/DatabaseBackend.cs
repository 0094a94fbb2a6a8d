/*
 * Extends the base backend with the acting person and batch loading. GetObjects loads each id
 * through the virtual GetObject, so subclass checks apply. It keeps request order and drops ids
 * that resolve to null; an empty array yields an empty list.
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

        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            var objs = new List<INObject>();
            foreach (var id in ids)
            {
                var obj = GetObject(id);
                if (obj != null)
                    objs.Add(obj);
            }
            return objs;
        }
    }
}
