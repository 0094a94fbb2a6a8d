/*
 * Declares asynchronous access checks on objects: computing a subject's access level, checking a
 * change or a child creation, and gathering access records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IObjectSecurity
    {
        Task<AccessLevel> CalcAccessAsync(INObject obj, IAccessSubject subject, AccessFlags flags = AccessFlags.None);
        /// <summary>
        /// The result pairs a flag with a string, and all changes and organisation units are passed
        /// in as lookups by id.
        /// </summary>
        Task<(bool, string)> DemandChangeAsync(INObject obj, INChange change, IAccessSubject subject, IReadOnlyDictionary<Guid, INChange> allChangesById, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits);
        Task<bool> DemandCreateAsync(INObject parent, int childTypeId, IAccessSubject subject);
        Task<IReadOnlyCollection<AccessRecord>> GetAccessRecordsWithInheritableAsync(INObject obj, IReadOnlyDictionary<Guid, INChange> changesById, bool ignoreSecretInfo = false);
    }
}
