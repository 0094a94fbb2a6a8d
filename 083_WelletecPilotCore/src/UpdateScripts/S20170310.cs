/*
 * Builds a recycle-bin state for an object from three delete-related attributes read by fixed
 * keys. Each reader falls back when its attribute is missing or holds no value: the date becomes
 * the current UTC time, and the person and position identifiers become 0.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20170310
    {
		public static DStateInfo GetState(DObject selectedObject)
        {
            return new DStateInfo {State = ObjectState.InRecycleBin, Date = GetDeleteDate(selectedObject), PersonId = GetDeletePersonId(selectedObject), PositionId = GetDeletePositionId(selectedObject)};
        }
        private static int GetDeletePersonId(DObject selectedObject)
        {
            var id = 0;
            DValue value = null;
            // Both conditions must hold: the attribute exists and its integer part has a value;
            // otherwise 0 is returned.
            if (selectedObject.Attributes.TryGetValue("DeleteInitiatorPerson BE56ECD1-F4C5-40E2-A83C-274EAE4D02A9", out value) && value.IntValue.HasValue)
                id = (int)(value.IntValue.Value);
            return id;
        }

        private static System.DateTime GetDeleteDate(DObject selectedObject)
        {
            // Default used when the delete date is absent, so the stored date then depends on when
            // this code runs.
            var time = System.DateTime.UtcNow;
            DValue value = null;
            if (selectedObject.Attributes.TryGetValue("DeleteDate 9349ED7C-C2D7-4B8B-852A-83140F158611", out value) && value.DateValue.HasValue)
                time = value.DateValue.Value;
            return time;
        }

        private static int GetDeletePositionId(DObject selectedObject)
        {
            var id = 0;
            DValue value = null;
            if (selectedObject.Attributes.TryGetValue("DeleteInitiatorPosition 35E355AC-97B3-40FC-9636-1648402040D4", out value) && value.IntValue.HasValue)
                id = (int)(value.IntValue.Value);
            return id;
        }
    }
}
