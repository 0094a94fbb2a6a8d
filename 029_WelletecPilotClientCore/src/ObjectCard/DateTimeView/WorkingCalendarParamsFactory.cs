/*
 * Builds the working-calendar settings a deadline field needs: the calculator taken from the
 * observer, the name of the attribute that picks the calendar, and that attribute's starting
 * value. Create reads the name from the attribute's XML configuration and looks it up among the
 * card's initial values. A private immutable class carries the three results.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    /// <summary>
    /// Working-day parameters of a deadline attribute: the calendar source is the attribute its
    /// configuration names in CalendarSourceAttrName (the server's calendar update script points
    /// task deadlines at "executor"), its starting value is read from the card's initial values.
    /// </summary>
    public class WorkingCalendarParamsFactory : IWorkingCalendarParamsFactory
    {
        private readonly ICalendarObserver _calendarObserver;
        private readonly INAttribute _attribute;

        public WorkingCalendarParamsFactory(ICalendarObserver calendarObserver, INAttribute attribute)
        {
            _calendarObserver = calendarObserver;
            _attribute = attribute;
        }

        public IWorkingCalendarParams Create(IReadOnlyDictionary<string, DValue> initAttrsSource)
        {
            string sourceAttrName = null;
            // The name is read from the root element's attribute. With no configuration, or with
            // one that lacks CalendarSourceAttrName, the name stays null. A non-empty
            // configuration that is not well-formed XML makes XElement.Parse throw.
            if (!string.IsNullOrEmpty(_attribute?.Configuration))
                sourceAttrName = XElement.Parse(_attribute.Configuration).Attribute("CalendarSourceAttrName")?.Value;

            DValue initValue = null;
            // The lookup runs only when a name was found, and a null dictionary skips it. If the
            // key is absent, TryGetValue sets initValue to null; for example, with the name
            // "executor" missing from the source, the result carries a null initial array.
            if (sourceAttrName != null)
                initAttrsSource?.TryGetValue(sourceAttrName, out initValue);

            // A null observer or a null initial value passes through as null rather than failing.
            return new WorkingCalendarParams(_calendarObserver?.WorkingDaysCalculator, sourceAttrName, initValue?.ArrayIntValue);
        }

        private class WorkingCalendarParams : IWorkingCalendarParams
        {
            public WorkingCalendarParams(IAsyncWorkingDaysCalculator workingDaysCalculator, string calendarSourceAttrName, int[] initValue)
            {
                WorkingDaysCalculator = workingDaysCalculator;
                CalendarSourceAttrName = calendarSourceAttrName;
                CalendarSourceAttrNameInitValue = initValue;
            }

            public IAsyncWorkingDaysCalculator WorkingDaysCalculator { get; }
            public string CalendarSourceAttrName { get; }
            public int[] CalendarSourceAttrNameInitValue { get; }
        }
    }
}
