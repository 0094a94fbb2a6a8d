/*
 * Async hook, run for each registered listener, that receives the changeset data and a modifier
 * backend.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IPostCommitListener
    {
        Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend);
    }
}
