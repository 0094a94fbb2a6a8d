/*
 * A view that can be asked to scroll to its end.
 */
namespace Welletec.Pilot.Client.Tasks
{
    public interface IScrollView
    {
        void ScrollToEnd();
    }
}
