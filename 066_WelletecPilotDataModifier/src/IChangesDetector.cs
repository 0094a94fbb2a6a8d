/*
 * Asynchronously works out the DChange records that depend on a set of changes, for a given
 * person.
 */
namespace Welletec.Pilot.DataModifier
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IChangesDetector
    {
        Task<IReadOnlyCollection<DChange>> GetDependentChangesAsync(
            IEnumerable<INChange> changes, 
            INPerson currentPerson);
    }
}
