/*
 * Builds label text for people from their main position, which is looked up in the repository by
 * its id. An id of 0 means the person has no position.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools
{
    public static class PersonDisplayNameFormatter
    {
        /// <summary>
        /// Returns null for a deleted person or one with no main position. Otherwise it formats the
        /// name with the title of the unit found for that id.
        /// </summary>
        public static string Format(INPerson person, IProjectionsRepository repository)
        {
            if (person.IsDeleted)
            {
                return null;
            }
            var mainPosition = person.MainPosition();
            if (mainPosition == 0)
            {
                return null;
            }
            var personPosition = repository.GetOrganisationUnit(mainPosition);
            return Format(person, personPosition);
        }

        public static string Format(INPerson person, INOrganisationUnit personPosition)
        {
            // Uses the login when the display name is null or empty, and appends the position
            // title in parentheses, giving "Login (Title)".
            return (string.IsNullOrEmpty(person.DisplayName) ? person.Login : person.DisplayName) + $" ({personPosition.Title})";
        }

        /// <summary>
        /// Extension method that returns the localized not-assigned text when the main position id
        /// is 0, and otherwise the title of that unit.
        /// </summary>
        public static string GetPositionTitle(this INPerson person, IProjectionsRepository repository)
        {
            if (person.MainPosition() == 0)
            {
                return Resources.NotAssignedToPositionString;
            }
            return repository.GetOrganisationUnit(person.MainPosition()).Title;
        }
    }
}
