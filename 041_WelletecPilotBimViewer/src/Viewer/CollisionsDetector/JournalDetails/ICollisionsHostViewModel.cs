/*
 * Host services for collision journal details: issue version navigation, the main view model, node
 * lookup by Guid, user state lookup and the current measurement settings.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.SDK;
using System;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails
{
    public interface ICollisionsHostViewModel
    {
        ICommand NavigateToIssueVersion { get; }
        IMainViewModel MainViewModel { get; }
        
        IfcNodeId TryToFindIfcNode(Guid nodeId);

        IUserState GetItemState(Guid stateId);

        MeasurementToolsSettings CurrentMeasurementSettings { get; }
    }
}
