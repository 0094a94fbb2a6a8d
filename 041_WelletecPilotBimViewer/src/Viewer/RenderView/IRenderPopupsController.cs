/*
 * Manages the overlay popups over the render view: telemetry, a progress indicator, remark popups,
 * model info and panorama popups, and a compare overlay for versions. A remark popup is shown from
 * a view model and updated from a data object. It is read back and hidden as the single open one,
 * and RemarksPopupId gives its id or null. The controller implements IDisposable, so its owner
 * must dispose it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.AirspaceOverlay;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IRenderPopupsController : IDisposable
    {
        bool ShowTelemetry { get; set; }
        /// <summary>
        /// The telemetry popup's top position depends on whether the view cube is shown.
        /// </summary>
        void AdjustTelemetryPopupTop(bool isShowViewCube);
        void UpdateTelemetry(Dictionary<string, string> data);

        void UpdateProgress(double progress, string text);
        /// <summary>
        /// Returns the ProgressPopup it shows. HideProgressIndicator takes no argument.
        /// </summary>
        ProgressPopup ShowProgressIndicator();
        void HideProgressIndicator();

        bool PopupsOverlayVisible { get; set; }

        void HidePopups();
        void ShowPopups();

        /// <summary>
        /// goToEditMode is passed together with the view model, so a popup can open already in edit
        /// mode.
        /// </summary>
        void ShowRemarkPopup(IRemarkPopupViewModel viewModel, bool goToEditMode);

        void UpdateRemarkPopup(IDataObject remark);

        IRemarkPopupViewModel GetOpenedRemarkPopup();

        void HideRemarkPopup();

        Guid? RemarksPopupId { get; }
        IModelInfoPopup ShowModelInfoPopup();
        /// <summary>
        /// Unlike the progress and remark popups, the model info popup is hidden by passing back
        /// the instance that ShowModelInfoPopup returned.
        /// </summary>
        void HideModelInfoPopup(IModelInfoPopup modelInfoPopup);

        void ShowPanoramaPopup();
        void HidePanoramaPopup();

        void UpdateCloudSourcePanoramaPopup(PointCloudColorSource source);

        /// <summary>
        /// Each UpdateCompareOverlay method takes one int count. ShowOrUpdateCompareOverlay takes
        /// the two version labels and the comparison info together.
        /// </summary>
        void UpdateCompareOverlayAdded(int added);

        void UpdateCompareOverlayDeleted(int deleted);

        void UpdateCompareOverlayModified(int modified);

        void UpdateCompareOverlayAttributesModified(int modified);

        void UpdateCompareOverlayUnchanged(int unchanged);

        void ShowOrUpdateCompareOverlay(string versionFrom, string versionTo, VersionsComparisonInfo versionsComparisonInfo);
        
        void HideCompareOverlay();
    }
}
