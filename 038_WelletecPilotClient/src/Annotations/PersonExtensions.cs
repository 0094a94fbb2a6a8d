/*
 * Checks whether a person holds a given position by testing whether any entry of the person's
 * Positions equals the required id.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Annotations
{
    public static class PersonExtensions
    {
        public static bool IsPersonOnRequiredPosition(this INPerson person, System.Guid databaseId, int requiredId)
        {
            var result = false;

            result = person.Positions.Any(unit => unit.Equals(requiredId));            

            return result;
        }
    }
}
