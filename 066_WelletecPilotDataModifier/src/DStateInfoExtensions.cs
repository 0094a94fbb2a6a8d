/*
 * Lets a state be set from a person object by passing the person's id and first listed position; a
 * person with no positions makes First throw.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class DStateInfoExtensions
    {
        public static void SetState(this DStateInfo stateInfo, ObjectState state, DPerson person)
        {
            stateInfo.SetState(state, person.Id, person.Positions.First());
        }

        public static void SetState(this DStateInfo stateInfo, ObjectState state, INPerson person)
        {
            stateInfo.SetState(state, person.Id, person.Positions.First());
        }
    }
}
