/*
 * Pairs a person with an organisation unit and picks the name to show for that pair.
 */
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Items
{
    public class ResponsiblePositionItem : PropertyChangedBase
    {
        public ResponsiblePositionItem(IPerson person, IOrganisationUnit position)
        {
            Position = position;
            Person = person;
        }
        public IPerson Person { get; }
        public IOrganisationUnit Position { get; }

        public string DisplayName
        {
            get
            {
                // The person may be null or have no name. In either case the position title is
                // used instead, so Position must then be non-null.
                if (!string.IsNullOrEmpty(Person?.ActualName))
                    return Person.ActualName;

                return Position.Title;
            }
        }
    }
}
