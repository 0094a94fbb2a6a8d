/*
 * Schedule view model contract with a change notification and a read-only flag.
 */
namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.Schedule
{
    interface IScheduleViewModel
    {
        void OnScheduleValueChanged();
        bool IsReadOnly { get; }
    }
}
