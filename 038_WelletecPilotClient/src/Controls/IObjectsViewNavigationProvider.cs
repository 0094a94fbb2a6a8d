/*
 * Runs a search expression or only prepares it, and shows a node, optionally muting navigation
 * errors.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.Controls
{
    public interface IObjectsViewNavigationProvider
    {
        void Search(ISearchExpression expression, bool executeSearch);
        void ShowNode(NavigationTarget target, bool openIt, bool muteNavigationErros);
    }
}
