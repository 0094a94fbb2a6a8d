/*
 * Reports that working-date calculation exceeded its iteration limit. The message names the
 * person's login, or the org unit id when no person is given.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    class CalendarCountException : PilotException
    {
        private string _message;

        public override string Message
        {
            get { return _message; }
        }

        public CalendarCountException(INPerson person, INOrganisationUnit orgunit)
        {
            if (person != null)
            {
                _message = "Error in calculation of working date for " + person.Login + ". Exceeded the maximum number of iterations.";
            }
            else
            {
                // orgunit is dereferenced only on this path, when person is null.
                _message = string.Format("Error in calculation of working date for org unit {0}. Exceeded the maximum number of iterations.", orgunit.Id);
            }
        }
    }
}
