/*
 * Navigation control contract that is generic over its history item type.
 */
namespace Welletec.Pilot.Client.Controls.Navigation
{
    /// <summary>
    /// The in modifier makes the parameter contravariant, so a control for a base item type also
    /// accepts derived items.
    /// </summary>
    public interface INavigationControl<in THistoryItem>
    {
        bool CanChangeParent();
        void NavigateTo(THistoryItem item);
    }

}
