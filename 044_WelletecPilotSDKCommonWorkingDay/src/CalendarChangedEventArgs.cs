/*
 * Event payload for calendar changes: it names the changed object by Guid, says whether it was
 * added, updated or removed, and may carry its schedule, which is null when not passed.
 */
namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public enum ChangeKind
    {
        Added,
        Updated,
        Removed
    }

    public class CalendarChangedEventArgs : System.EventArgs
    {
        public CalendarChangedEventArgs(System.Guid objectId, ChangeKind changeKind, Schedule schedule = null)
        {
            ObjectId = objectId;
            ChangeKind = changeKind;
            Schedule = schedule;
        }

        public System.Guid ObjectId { get; }

        public Schedule Schedule { get; }

        public ChangeKind ChangeKind { get; }
    }
}
