/*
 * Sets the state on a DStateInfo for a person, passing the person's id and first position.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class DStateInfoExtensions
    {
        public static void SetState(this DStateInfo stateInfo, ObjectState state, DPerson person)
        {
            // First() throws InvalidOperationException when the person has no positions, unlike
            // MainPosition, which falls back to the default value.
            stateInfo.SetState(state, person.Id, person.Positions.First());
        }

        public static void SetState(this DStateInfo stateInfo, ObjectState state, INPerson person)
        {
            stateInfo.SetState(state, person.Id, person.Positions.First());
        }
    }
}
