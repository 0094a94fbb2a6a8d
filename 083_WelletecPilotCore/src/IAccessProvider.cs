/*
 * Declares an asynchronous source of the access records for an object, given a list of changes,
 * with an option to ignore secret info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IAccessProvider
    {
        Task<IReadOnlyCollection<AccessRecord>> LoadAccessAsync(INObject obj,
            IReadOnlyList<INChange> changes,
            bool ignoreSecretInfo = false);
    }
}
