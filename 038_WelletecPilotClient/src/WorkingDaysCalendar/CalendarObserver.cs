/*
 * Each Load builds a working-days calculator and a calendar watch session from the context's
 * repository, after disposing any earlier session. The calculator is exposed through an async
 * wrapper. The session gets the same calculator as its change listener, so objects added, updated
 * or removed under the calendar root reach it. The wrapper is passed as the session's initializer
 * and is told when the initial hierarchy has loaded.
 */
using System.Collections.Concurrent;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    internal class CalendarObserver : ICalendarObserver
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private WorkingDaysCalculatorAsyncWrapper _workingDaysCalculator;
        private CalendarObserverSession _session;

        public CalendarObserver(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IAsyncWorkingDaysCalculator WorkingDaysCalculator => _workingDaysCalculator;

        public void Load(IContextWrapper context)
        {
            // Disposes the previous session first, so a reload does not leave an older session
            // watching the repository.
            Unload();
            var repository = context.GetRepository();
            var calendarTypes = CalendarUtils.GetCalendarTypes(repository.GetMetadata().Types);
            var calculator = new WorkingDaysCalculator(repository.AsDatabaseBackend(), true);
            _workingDaysCalculator = new WorkingDaysCalculatorAsyncWrapper(calculator);
            // Dictionaries serve as concurrent sets of type names, and the byte value is always 0.
            // The session adds leaf types to this same instance later.
            var leafTypeNames = new ConcurrentDictionary<string, byte>(calendarTypes.LeafTypes.ToDictionary(x => x, x => (byte)0));
            // Holds a single entry: the calendar folder type name.
            var folderTypeNames = new ConcurrentDictionary<string, byte>(new[] { new { TypeName = calendarTypes.Folder, Id = (byte)0 } }.ToDictionary(x => x.TypeName, x => x.Id));
            _session = new CalendarObserverSession(leafTypeNames, folderTypeNames, repository, context.GetConnectionListener(_dispatcher), _dispatcher, calculator, _workingDaysCalculator);
        }

        public void Unload()
        {
            if (_session != null)
            {
                _session.Dispose();
            }
        }
    }
}
