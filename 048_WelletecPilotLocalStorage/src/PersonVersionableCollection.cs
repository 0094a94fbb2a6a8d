/*
 * Adapts VersionableCollection to people keyed by their int Id. The base class holds the entries
 * and triggers a remote load of people from the last known change. Changed people are forwarded to
 * the listener.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class PersonVersionableCollection : VersionableCollection<int, INPerson>
    {
        private readonly IRemoteStorage _remoteStorage;
        private readonly IDataProviderListener _listener;

        public PersonVersionableCollection(IRemoteStorage remoteStorage, IDataProviderListener listener)
        {
            _remoteStorage = remoteStorage;
            _listener = listener;
        }

        protected override int GetId(INPerson entity)
        {
            return entity.Id;
        }

        protected override long GetLastChange(INPerson entity)
        {
            return entity.LastChange;
        }

        /// <summary>
        /// The load is started from the highest change already held or requested, not from zero.
        /// Nothing comes back from this call.
        /// </summary>
        protected override void Load(long lastKnownChange)
        {
            _remoteStorage.LoadPeople(lastKnownChange);
        }

        protected override void Notify(IEnumerable<INPerson> changed)
        {
            _listener.UpdatePeople(changed);
        }
    }
}
