/*
 * Single callback signalling that calendar initialization has finished.
 */
namespace Welletec.Pilot.Core.WorkingDaysCalendar 
{
    public interface ICalendarInitializer
    {
        void Initialized();
    }
}
