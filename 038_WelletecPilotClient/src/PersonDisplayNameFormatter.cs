/*
 * Builds the text shown for a person: their display name, or their login if there is none,
 * followed by the title of their main position's organisation unit in parentheses. A main position
 * of zero is treated as having no position.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client
{
    public static class PersonDisplayNameFormatter
    {
        public static string Format(INPerson person, IProjectionsRepository repository)
        {
            // Deleted people and people with main position zero get null instead of a string, so
            // callers must check for it.
            if (person.IsDeleted)
                return null;

            if (person.MainPosition() == 0)
                return null;

            var personPosition = repository.GetOrganisationUnit(person.MainPosition());

            return Format(person, personPosition);
        }

        public static string Format(INPerson person, INOrganisationUnit personPosition)
        {
            // Example: an empty DisplayName, a Login of "user1" and a unit Title of "Manager" give
            // "user1 (Manager)".
            return (string.IsNullOrEmpty(person.DisplayName) ? person.Login : person.DisplayName) + " (" + personPosition.Title + ")";
        }

        public static string GetPositionTitle(this INPerson person, IProjectionsRepository repository)
        {
            // Zero returns the localized "not assigned" text instead of looking anything up in the
            // repository.
            return person.MainPosition() == 0
                ? LocalizationResources.NotAssignedToPositionString
                : repository.GetOrganisationUnit(person.MainPosition()).Title;
        }
    }
}
