/*
 * Exports the working calendar service to MEF. It returns calendar days for an org unit or a
 * person and passes change notifications through from the wrapped service.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IWorkingCalendarService))]
  class PluginWorkingCalendarService : IWorkingCalendarService
  {
    private IWorkingCalendarService _service;

    public event EventHandler<CalendarChangedEventArgs> OnChanged
    {
      // Handlers attach directly to the wrapped service's event, so the sender they receive is
      // whatever the wrapped service raises with.
      add { _service.OnChanged += value; }
      remove { _service.OnChanged -= value; }
    }

    public PluginWorkingCalendarService(IWorkingCalendarService service)
    {
      // A null service fails at construction instead of at first use.
      _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public Task<ICalendarDay> GetOrgUnitCalendarDayAsync(int orgunitId, DateTime date)
    {
      return _service.GetOrgUnitCalendarDayAsync(orgunitId, date);
    }

    public Task<ICalendarDay> GetPersonCalendarDayAsync(int personId, DateTime date)
    {
      return _service.GetPersonCalendarDayAsync(personId, date);
    }
  }
}
