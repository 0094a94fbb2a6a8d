/*
 * Contract that lets a caller ask a view to scroll to a given PersonInfo item.
 */
namespace Welletec.Pilot.MyAdmin
{
    public interface IPersonViewOwner
    {
        void ScrollToPersonItem(PersonInfo person);
    }
}
