/*
 * Builds display titles for organisation units and the people on positions, and derives ids for
 * person subnodes. A filled position shows the holder's name with the unit title, a vacant one
 * shows the unit title with its padded id, and other kinds keep their title.
 */
namespace Welletec.Pilot.Core
{
    using Welletec.Pilot.DataClasses;

    public class OrganisationUtils
    {
        /// <summary>
        /// Pads ids to at least four digits, so 7 shows as 0007.
        /// </summary>
        private const string DISPLAY_ID_FORMAT = "D4";

        public static string GetTitle(INOrganisationUnit organisationUnit, INPerson personOnPosition)
        {
            if (organisationUnit.Kind != OrgUnitKind.Position)
                return organisationUnit.Title;
            if (personOnPosition == null)
                return GetTitle(organisationUnit.Title, organisationUnit.Id);

            return GetTitle(GetActualDisplayName(personOnPosition), organisationUnit.Title);
        }

        public static string GetActualDisplayName(INPerson person)
        {
            // Uses the login when the display name is null or empty.
            return !string.IsNullOrEmpty(person.DisplayName) ? person.DisplayName : person.Login;
        }

        /// <summary>
        /// If either part is empty only the other is shown, the unit in parentheses: "Ann (Sales)",
        /// "(Sales)" or "Ann".
        /// </summary>
        public static string GetTitle(string personName, string organizayionUnitName)
        {
            if (string.IsNullOrEmpty(organizayionUnitName))
                return personName;
            if (string.IsNullOrEmpty(personName))
                return string.Format("({0})", organizayionUnitName);
            return string.Format("{0} ({1})", personName, organizayionUnitName);
        }

        public static string GetTitle(string organisationUnitTitle, int organisationUnitId)
        {
            return string.Format("{0} - {1}", organisationUnitTitle, organisationUnitId.ToString(DISPLAY_ID_FORMAT));
        }

        public static int GetPersonSubnodeId(int parentOrgUnitId, int presonId)
        {
            // Person 5 under unit 12 gives 5012.
            return 1000 * presonId + parentOrgUnitId;
        }

    }
}
