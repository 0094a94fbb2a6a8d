/*
 * Disposable source of an async working days calculator, with an asynchronous LoadAsync step.
 */
using Welletec.Pilot.Core.WorkingDaysCalendar;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.WorkingDaysCalendar
{
    public interface IServerCalendarObserver: IDisposable
    {
        Task LoadAsync();

        IAsyncWorkingDaysCalculator WorkingDaysCalculator { get; }
    }
}
