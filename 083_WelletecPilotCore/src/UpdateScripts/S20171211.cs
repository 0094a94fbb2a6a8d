/*
 * Appends each person's old positions to Positions in ascending Order, after any positions already
 * in the list.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    using System.Collections.Generic;
    using System.Linq;

    using Welletec.Pilot.DataClasses;

    public static class S20171211
    {
        public static void UpdatePositions(IEnumerable<DPerson> people)
        {
            foreach (var person in people)
            {
                person.Positions.AddRange(person.OldPositions.OrderBy(x => x.Order).Select(x => x.Position));
            }
        }
    }
}
