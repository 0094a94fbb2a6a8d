/*
 * Display data for a position that has a person on it. The constructor reads the person's display
 * name and id and the position title once, and both arguments must be non-null.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public class PersonOnPositionViewModel : PropertyChangedBase
    {
        public PersonOnPositionViewModel(INOrganisationUnit position, INPerson person)
        {
            PersonShortName = person.DisplayName;
            PersonId = person.Id;
            PositionTitle = position.Title;
        }

        public string PersonShortName { get; }
        public int PersonId { get; }
        public string PositionTitle { get; }
    }
}
