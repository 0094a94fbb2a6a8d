/*
 * Adapts VersionableCollection to organisation units keyed by their int Id. The base class stores
 * the units and decides when to ask remote storage for newer ones. Changed units are passed on to
 * the listener.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class OrganisationUnitVersionableCollection : VersionableCollection<int, INOrganisationUnit>
    {
        private readonly IRemoteStorage _remoteStorage;
        private readonly IDataProviderListener _listener;

        public OrganisationUnitVersionableCollection(IRemoteStorage remoteStorage, IDataProviderListener listener)
        {
            _remoteStorage = remoteStorage;
            _listener = listener;
        }

        protected override int GetId(INOrganisationUnit entity)
        {
            return entity.Id;
        }

        protected override long GetLastChange(INOrganisationUnit entity)
        {
            return entity.LastChange;
        }

        /// <summary>
        /// lastKnownChange is the highest change number already held or requested by the base
        /// class. The call returns nothing, so this collection is not filled here.
        /// </summary>
        protected override void Load(long lastKnownChange)
        {
            _remoteStorage.LoadOrganisationUnits(lastKnownChange);
        }

        protected override void Notify(IEnumerable<INOrganisationUnit> changed)
        {
            _listener.UpdateOrganisationUnits(changed);
        }
    }
}
