/*
 * Callback that receives the answer to a change together with the changeset data the answer
 * belongs to.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseChangeResultListener
    {
        void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset);
    }
}
