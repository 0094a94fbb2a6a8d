/*
 * Serves inheritable access records for an object straight from the server storage reader. It
 * handles one object or a batch at a time, with no local cache in between.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Redis
{
    public class InheritableAccessDataStoragePg : IInheritableAccessDataStorage
    {
        private readonly IServerStorageReader _reader;

        public InheritableAccessDataStoragePg(IServerStorageReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// A null result from the reader marks the object as unknown. So an object with no stored
        /// records gives (false, null), while an empty list gives (true, empty).
        /// </summary>
        public async Task<(bool, System.Collections.Generic.IReadOnlyList<AccessRecord>)> TryGetValueAsync(Guid objId)
        {
            var access = await _reader.LoadInheritableAccessAsync(objId);
            return (access != null, access);
        }

        public Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
        {
            return _reader.LoadInheritableAccessAsync(objId);
        }

        public Task<IReadOnlyDictionary<Guid, System.Collections.Generic.IReadOnlyList<AccessRecord>>> LoadAsync(IEnumerable<Guid> objIds)
        {
            return _reader.LoadInheritableAccessAsync(objIds);
        }

        public void SetValue(Guid objId, List<AccessRecord> value)
        {
        }

        public void Remove(Guid obj)
        {
        }
    }
}
