/*
 * List view for workflow stages whose only change is to supply StagesListViewAutomationPeer, which
 * exposes grouped rows to UI automation.
 */
using System.Windows.Automation.Peers;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages
{
    internal class StagesListView : GenericListView
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new StagesListViewAutomationPeer(this);
        }
    }
}
