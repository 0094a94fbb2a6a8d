/*
 * Creates the coordination model for a project when none exists yet.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using res = Welletec.Pilot.BimViewer.Properties.Resources; 
namespace Welletec.Pilot.BimViewer.Viewer
{
    public interface ICoordinationModelClientCreator
    {
        /// <summary>
        /// The Task carries no result, so a caller that needs the model must look it up after
        /// awaiting. The project id is the only input.
        /// </summary>
        Task CreateCoordinationModelIfNotExists(Guid projectId);
    }
}
