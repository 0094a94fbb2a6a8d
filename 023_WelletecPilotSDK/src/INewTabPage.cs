/*
 * Builds buttons into an INewTabPageHost and is told the name of the clicked button.
 */
namespace Welletec.Pilot.SDK
{
    public interface INewTabPage
    {
        void BuildNewTabPage(INewTabPageHost host);
        void OnButtonClick(string name);
    }
}
