/*
 * Writes the inheritable access records implied by one object change, or does nothing when none
 * are computed.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using INChange = Welletec.Pilot.DataClasses.INChange;

namespace Welletec.Pilot.Server.Core
{
    public class ServerInheritableAccessApplier : IInheritableAccessApplier
    {
        public Task ApplyAsync(IServerStorage writer, INChange change)
        {
            // A change with no Old side passes null as the old access.
            if (!InheritableAccessCalculator.TryCalcUpdate(change.Old?.Access, change.New.Access, out var records, out _))
                return Task.CompletedTask;

            return writer.UpdateInheritableAccessAsync(change.New.Id, records);
        }
    }
}
