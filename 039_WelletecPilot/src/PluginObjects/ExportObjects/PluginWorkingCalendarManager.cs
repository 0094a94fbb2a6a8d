/*
 * Exports the working calendar manager to MEF and hands each calculation to the wrapped manager.
 * The calculations are the date reached after a number of working days and the count of working
 * days between two dates, each for either an org unit or a person identified by an integer id.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IWorkingCalendarManager))]
  class PluginWorkingCalendarManager : IWorkingCalendarManager
  {
    /// <summary>
    /// Assigned only in the constructor. A null service is not rejected here, unlike in the
    /// calendar service wrapper.
    /// </summary>
    private IWorkingCalendarManager _service;

    public PluginWorkingCalendarManager(IWorkingCalendarManager service)
    {
      _service = service;
    }
    public Task<DateTime> GetOrgUnitWorkingDateAsync(DateTime start, int workingDays, int orgunitId)
    {
      return _service.GetOrgUnitWorkingDateAsync(start, workingDays, orgunitId);
    }

    public Task<DateTime> GetPersonWorkingDateAsync(DateTime start, int workingDays, int personId)
    {
      return _service.GetPersonWorkingDateAsync(start, workingDays, personId);
    }

    public Task<int> GetOrgUnitWorkingDaysCountAsync(DateTime start, DateTime end, int orgunitId)
    {
      return _service.GetOrgUnitWorkingDaysCountAsync(start, end, orgunitId);
    }

    public Task<int> GetPersonWorkingDaysCountAsync(DateTime start, DateTime end, int personId)
    {
      return _service.GetPersonWorkingDaysCountAsync(start, end, personId);
    }
  }
}
