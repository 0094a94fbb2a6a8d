/*
 * Stores access record lists per object id, loaded asynchronously and set or removed
 * synchronously; the enum names the matching cache actions: none, set and remove.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IInheritableAccessDataStorage
    {
        Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId);

        void SetValue(Guid objId, List<AccessRecord> value);

        void Remove(Guid obj);
    }

    public enum InheritableAccessCacheAction
    {
        None,
        Set,
        Remove
    }
}
