/*
 * Contract for working-day date arithmetic per org unit or person: one pair moves a start date by
 * a number of working days, the other counts working days between two dates.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public interface IWorkingCalendarManager
    {
        Task<System.DateTime> GetOrgUnitWorkingDateAsync(System.DateTime start, int workingDays, int orgunitId);

        Task<System.DateTime> GetPersonWorkingDateAsync(System.DateTime start, int workingDays, int personId);

        Task<int> GetOrgUnitWorkingDaysCountAsync(System.DateTime start, System.DateTime end, int orgunitId);

        Task<int> GetPersonWorkingDaysCountAsync(System.DateTime start, System.DateTime end, int personId);
    }
}
