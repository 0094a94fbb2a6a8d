/*
 * Handler receiver that shows a navigation target, optionally opening it with a scroll position,
 * navigates to items and clears the selection.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client
{
    public interface IDocumentExplorer : IHandlerReciever
    {
        void ShowNode(NavigationTarget target, bool openIt, ScrollPosition scrollPosition = null);
        void NavigateTo(NavigationNodeItem item, ScrollPosition scrollPosition);
        void ClearSelection();
    }
}
