/*
 * Declares a calendar source with paired Load(context) and Unload calls, alongside an asynchronous
 * working-days calculator.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces
{
    public interface ICalendarObserver
    {
        void Load(IContextWrapper context);
        void Unload();

        IAsyncWorkingDaysCalculator WorkingDaysCalculator { get; }
    }
}
