/*
 * Builds the display text for an organisation unit from who holds it now, who is logged in and who
 * holds it originally.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class TaskExtensions
    {
        public static string GetPersonOnPositionDisplayName(this IProjectionsRepository repository, INOrganisationUnit position)
        {
            var currentPerson = repository.GetPersonOnOrganisationUnit(position.Id, PersonOnPositionKind.Active);
            // With no active holder, a Position shows its title with the Inactive suffix, and
            // other unit kinds show just the title.
            if (currentPerson == null)
            {
                return position.Kind == OrgUnitKind.Position
                    ? $"{position.Title} ({Properties.Resources.Inactive})"
                    : position.Title;
            }

            var personConnected = repository.CurrentPerson();
            // The connected user sees YouString in place of their own name.
            var personName = currentPerson.Id == personConnected.Id
                ? Properties.Resources.YouString
                : currentPerson.ActualName();
            if (currentPerson.Id == position.Person) // если ориг.исполнитель - этот сотрудник
                return personName;
            if (position.Person == -1) // то, что не в поставке /временный ориг.исполнитель/
                return $"{position.Title} ({Properties.Resources.Vice} {personName})";

            // Example: Person 5 named Bob with active holder Ann gives Bob followed by the Vice
            // text and Ann in parentheses.
            var origPerson = repository.GetPerson(position.Person);

            return $"{origPerson.ActualName()} ({Properties.Resources.Vice} {personName})";
        }
    }
}
