/*
 * Asynchronously loads a read-only collection of AccessRecord for one object, also given changes
 * keyed by Guid; ignoreSecretInfo is false unless the caller passes it.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;

    public interface IAccessProvider
    {
        Task<IReadOnlyCollection<AccessRecord>> LoadAccessAsync(
            INObject obj, 
            IReadOnlyDictionary<Guid, INChange> changesById,
            bool ignoreSecretInfo = false);
    }
}
