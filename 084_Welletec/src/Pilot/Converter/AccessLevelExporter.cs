/*
 * Builds the access record list of a converted object from three sources. The creator's positions
 * each get full access, inheritable records are copied from the parent, and the version's
 * privileges are optionally read from the host. Privilege rows arrive through
 * PluginDataSetExporter, which calls ExportAccessLevel with the object and parent packed into an
 * object array. Privilege codes are mapped to access levels, and rows for groups or code 0 add
 * nothing.
 */
using System;
using System.Globalization;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter
{
    internal class AccessLevelExporter
    {
        private readonly IAppMain _appMain;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _orgUnitsCache;

        public AccessLevelExporter(IAppMain appMain, PluginDataSetExporter dataSetExporter,
            OrganozationUnitsCache orgUnitsCache)
        {
            if (appMain == null) throw new ArgumentNullException("appMain");
            if (dataSetExporter == null) throw new ArgumentNullException("dataSetExporter");
            if (orgUnitsCache == null) throw new ArgumentNullException("orgUnitsCache");
            _appMain = appMain;
            _dataSetExporter = dataSetExporter;
            _orgUnitsCache = orgUnitsCache;
        }

        public void ExportAccessLevels(DObject @object, DObject parent, int creatorId)
        {
            SetCreatorAccess(@object, creatorId);
            SetParentAccess(@object, parent);
        }

        /// <summary>
        /// Does the same as the first overload and then, only when exportAccessLevels is true,
        /// fetches the version's privileges using an invariantly formatted id.
        /// </summary>
        public void ExportAccessLevels(int versionId, DObject @object, DObject parent, int creatorId, bool exportAccessLevels)
        {
            SetCreatorAccess(@object, creatorId);
            SetParentAccess(@object, parent);
            if (exportAccessLevels)
            {
                var accessRoleGroup = _appMain.GetInfoAboutVersionsPrivileges(versionId.ToString(CultureInfo.InvariantCulture));
                _dataSetExporter.ExportDs(accessRoleGroup, ExportAccessLevel, string.Empty, new object[] { @object, parent });
            }
        }

        private void SetParentAccess(DObject obj, DObject parent)
        {
            // Only records whose Access is inheritable are copied. Each copy keeps the parent
            // record's org unit, level, expiry and InheritanceSource, and passes true as the third
            // Access argument, where direct grants below pass false.
            foreach (AccessRecord parentAccessRecord in parent.Access)
            {
                if (!parentAccessRecord.Access.IsInheritable)
                    continue;
                obj.Access.AddDistinct(new AccessRecord(parentAccessRecord.OrgUnitId, 0, parentAccessRecord.InheritanceSource,
                           new Access(parentAccessRecord.Access.AccessLevel, parentAccessRecord.Access.ValidThrough, true)));
            }
        }

        private void ExportAccessLevel(IPluginDataSet src, object[] param)
        {
            var @object = param[0] as DObject;

            var accessRoleGroup = src.AsString("_NAME");
            var privileges = src.AsInteger("_ACCESSLEVEL");
            var isGroup = src.AsInteger("_IS_GROUP");
            var toTime = src.AsDateTime("_FINISHTIME");
            // This sentinel finish time is replaced by DateTime.MaxValue, so such a grant gets no
            // expiry.
            if (toTime == new DateTime(1899, 12, 30))
                toTime = DateTime.MaxValue;
            
            if (isGroup == 1)
                return;

            if (@object == null)
                return;
            // A name the cache cannot match falls back to the first administrator id the cache
            // returns.
            var person = _orgUnitsCache.GetPerson(accessRoleGroup);
            if (person == null)
            {
                var administratorId = _orgUnitsCache.GetFirstAdminId();
                person = _orgUnitsCache.GetPerson(administratorId);
            }
            var accessLevel = GetAccessLevel(privileges);
            if (accessLevel == AccessLevel.NotSet)
                return;
            // Adds one record per position, each sourced from the object's own id. For example, a
            // person with positions 5 and 7 and code 2 yields two Full records, one for 5 and one
            // for 7.
            foreach (var positionId in person.Positions)
            {
                @object.Access.AddDistinct(new AccessRecord(positionId, 0, @object.Id, new Access(accessLevel, toTime, false)));
            }
        }

        /// <summary>
        /// Maps host codes as follows: 0 to NotSet, 1 to Control, and both 2 and 3 to Full. Any
        /// other code throws and aborts the export.
        /// </summary>
        private AccessLevel GetAccessLevel(int inPrivileges)
        {
            switch (inPrivileges)
            {
                case 0: return AccessLevel.NotSet;
                case 1: return AccessLevel.Control;
                case 2: return AccessLevel.Full;
                case 3: return AccessLevel.Full;
                default: throw new Exception(string.Format("Unexpected access level {0}", inPrivileges));
            }
        }

        private void SetCreatorAccess(DObject obj, int creatorId)
        {
            var creator = _orgUnitsCache.GetPerson(creatorId);
            foreach (var position in creator.Positions)
            {
                obj.Access.AddDistinct(new AccessRecord(position, 0, obj.Id, new Access(AccessLevel.Full, DateTime.MaxValue, false)));
            }
        }
    }
}
