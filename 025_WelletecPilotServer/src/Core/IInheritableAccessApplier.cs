/*
 * Applies inheritable access for one change, writing through the given storage.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IInheritableAccessApplier
    {
        Task ApplyAsync(IServerStorage writer, INChange change);
    }
}
