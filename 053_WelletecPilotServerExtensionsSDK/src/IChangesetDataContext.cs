/*
 * Wraps the changeset data that is handed to post-commit listeners.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IChangesetDataContext
    {
        INChangesetData ChangesetData { get; }
    }
}
