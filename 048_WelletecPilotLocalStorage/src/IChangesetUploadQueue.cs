/*
 * A contract for a queue of changesets to upload, which also supports removing an entry and
 * stopping.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface IChangesetUploadQueue
    {
        void Enqueue(INChangesetData changeset);
        void Remove(INChangesetData changeset);
        void Stop();
    }
}
