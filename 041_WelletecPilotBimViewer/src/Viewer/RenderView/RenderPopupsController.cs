/*
 * Manages the overlay popups drawn over the render view: remarks, model info, version comparison,
 * panorama, point cloud color source, progress and telemetry. Every shown popup is held in the
 * observable Popups collection, and most methods find a popup there by type with SingleOrDefault.
 * The Show methods reuse or replace an existing popup, so each type has at most one entry. The
 * remark, compare, panorama and color source popups are also cached in fields. Layout is computed
 * here: the panorama sits at the top-left margin, telemetry sits at 20 or 100 from the top, and
 * the color source popup is stacked below the telemetry popup and is re-placed whenever telemetry
 * or the panorama changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.AirspaceOverlay;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public class RenderPopupsController : PropertyChangedBase, IRenderPopupsController, IDisposable
    {
        private readonly IMainViewModel _mainViewModel;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// SingleOrDefault throws if two popups of one type are present, so new popups must only be
        /// added after checking for an existing one of that type.
        /// </summary>
        public ObservableCollection<IAirspaceOverlayDrawable> Popups { get; } =
            new ObservableCollection<IAirspaceOverlayDrawable>();

        /// <summary>
        /// Null while no comparison is shown, and every UpdateCompareOverlay method then does
        /// nothing.
        /// </summary>
        private ComparePopup _compareOverlay;

        private const double POPUP_MARGIN = 20;
        private const double POPUP_GAP = 12;
        private RemarkPopup _remarkPopup;
        private PanoramaPopup _panoramaPopup;
        private PointCloudColorSourcePopup _cloudColorSourcePopup;
        private bool _showTelemetry;
        /// <summary>
        /// Top of the telemetry popup: 20 by default or 100 when the view cube is shown. It is also
        /// the base from which the color source popup's top is computed.
        /// </summary>
        private double _telemetryOverlayTop = POPUP_MARGIN;

        private bool _popupsOverlayVisible = true;

        public RenderPopupsController(IMainViewModel mainViewModel, IContextThreadDispatcher dispatcher)
        {
            _mainViewModel = mainViewModel;
            _dispatcher = dispatcher;
        }

        public bool ShowTelemetry
        {
            get => _showTelemetry;
            set
            {
                // Unlike PopupsOverlayVisible, this setter has no equality check and sends no
                // change notification, so every assignment re-runs the show or hide step.
                _showTelemetry = value;
                if (_showTelemetry)
                {
                    ShowTelemetryMethod();
                }
                else
                {
                    HideTelemetryMethod();
                }

                // The color source popup's top depends on whether telemetry is visible, so it is
                // moved after each change.
                AdjustColorSourcePopupTop();
            }
        }

        public bool PopupsOverlayVisible
        {
            get => _popupsOverlayVisible;
            set
            {
                // Returning early ensures a change notification is raised only on a real change.
                if (_popupsOverlayVisible == value)
                    return;

                _popupsOverlayVisible = value;
                NotifyOfPropertyChange(nameof(PopupsOverlayVisible));
            }
        }

        public Guid? RemarksPopupId => GetOpenedRemarkPopup()?.Id;

        public IRemarkPopupViewModel GetOpenedRemarkPopup() => _remarkPopup?.ViewModel;

        public void UpdateProgress(double progress, string progressText)
        {
            // Reuses the existing progress popup or creates one; ShowProgressIndicator resets
            // Progress to 0, and the lines below then overwrite it.
            var popup = Popups?.OfType<ProgressPopup>().FirstOrDefault() ?? ShowProgressIndicator();
            if (popup != null)
            {
                // Double.MinValue marks indeterminate progress; for example,
                // UpdateProgress(Double.MinValue, "Loading") sets IsInfinit to true.
                popup.IsInfinit = progress == Double.MinValue;
                popup.Progress = progress;
                popup.ProgressText = progressText;
            }
        }
        
        public void UpdateTelemetry(Dictionary<string, string> data)
        {
            // While telemetry is off, incoming data is discarded and no popup is created.
            if(!ShowTelemetry)
                return;
            var popup = Popups?.OfType<TelemetryPopup>().FirstOrDefault() ?? ShowTelemetryMethod();
            if (popup == null)
                return;
            // A dictionary enumerates Keys and Values in the same order, so the two newline-joined
            // strings line up row by row; for example, {"FPS":"60","Draw":"12"} gives "FPS\nDraw"
            // and "60\n12".
            popup.Message = String.Join("\n", data.Keys);
            popup.Values = String.Join("\n", data.Values);
            // The color source popup is stacked below the telemetry popup using its height, so it
            // is re-placed after the content changes.
            AdjustColorSourcePopupTop();
        }
        
        public void HidePopups()
        {
            PopupsOverlayVisible = false;
        }

        public void ShowPopups()
        {
            PopupsOverlayVisible = true;
        }

        public void ShowRemarkPopup(IRemarkPopupViewModel viewModel, bool goToEditMode)
        {
            // Only one remark popup exists at a time, so the previous one is hidden and removed
            // before a new one is built.
            if (_remarkPopup != null)
            {
                HideRemarkPopup();
            }

            // Opening a remark turns on remark display in the render viewer.
            if(!_mainViewModel.RenderViewerViewModel.ShowRemarks)
            {
                _mainViewModel.RenderViewerViewModel.ShowRemarks = true;
            }

            _remarkPopup = new RemarkPopup(_mainViewModel.RenderViewerViewModel, viewModel);
            _remarkPopup.Show();
            Popups.Add(_remarkPopup);
            // Edit mode is set only after the popup has been shown and added.
            _remarkPopup.ViewModel.IsInEditMode = goToEditMode;
        }

        public void UpdateRemarkPopup(Welletec.Pilot.SDK.IDataObject newRemark)
        {
            if (_remarkPopup == null)
                return;
            
            // Refreshes only when the changed object is the remark being shown, and runs the
            // invalidation through the dispatcher.
            if (_remarkPopup.ViewModel.Id == newRemark.Id)
            {
                _dispatcher.Invoke(()=> _remarkPopup.ViewModel.Invalidate(newRemark));
            }
        }

        public void HideRemarkPopup()
        {
            if(_remarkPopup == null)
                return;
            // Hide runs on the caller's thread, while removing the popup from the collection and
            // clearing the field go through the dispatcher.
            _remarkPopup.Hide(true);
            _dispatcher.Invoke(() =>
            {
                Popups.Remove(_remarkPopup);
                _remarkPopup = null;
            });
        }

        public IModelInfoPopup ShowModelInfoPopup()
        {
            // Any existing model info popup is discarded and a new one is returned; the caller
            // passes that instance back to HideModelInfoPopup.
            var popup = Popups.OfType<ModelInfoPopup>().SingleOrDefault();
            if (popup != null)
                Popups.Remove(popup);

            popup = new ModelInfoPopup();
            Popups.Add(popup);
            popup.Show();
            return popup;
        }

        public void HideModelInfoPopup(IModelInfoPopup modelInfoPopup)
        {
            // Only ModelInfoPopup instances are removed; other implementations of the interface
            // are ignored.
            if (modelInfoPopup is ModelInfoPopup popup)
                Popups.Remove(popup);
        }
        
        public void UpdateCompareOverlayAdded(int added)
        {
            if (_compareOverlay != null)
                _compareOverlay.AddedCount = added;
        }

        public void UpdateCompareOverlayDeleted(int deleted)
        {
            if (_compareOverlay != null)
                _compareOverlay.RemovedCount = deleted;
        }

        public void UpdateCompareOverlayModified(int modified)
        {
            if (_compareOverlay != null)
                _compareOverlay.ModifiedCount = modified;
        }

        public void UpdateCompareOverlayAttributesModified(int modified)
        {
            if (_compareOverlay != null)
                _compareOverlay.AttributesModifiedCount = modified;
        }

        public void UpdateCompareOverlayUnchanged(int unchanged)
        {
            if (_compareOverlay != null)
                _compareOverlay.UnchangedCount = unchanged;
        }

        public void HideCompareOverlay()
        {
            // The popup is removed by type, and the cached field is cleared even if no popup was
            // found.
            var popup = Popups.OfType<ComparePopup>().SingleOrDefault();
            if (popup != null)
                Popups.Remove(popup);
            _compareOverlay = null;
        }

        public void ShowOrUpdateCompareOverlay(string versionFrom, string versionTo, VersionsComparisonInfo versionsComparisonInfo)
        {
            // The overlay is created on the first call and updated in place afterwards;
            // UnchangedCount is not set here, only through UpdateCompareOverlayUnchanged.
            if (_compareOverlay == null)
            {
                var overlay = new ComparePopup(versionFrom, versionTo, versionsComparisonInfo, _mainViewModel);
                Popups.Add(overlay);
                _compareOverlay = overlay;
            }
            _compareOverlay.VersionFrom = versionFrom;
            _compareOverlay.VersionTo = versionTo;
            _compareOverlay.AddedCount = versionsComparisonInfo.AddedNodes;
            _compareOverlay.ModifiedCount = versionsComparisonInfo.ModifiedNodes;
            _compareOverlay.AttributesModifiedCount = versionsComparisonInfo.AttributesModifiedNodes;
            _compareOverlay.RemovedCount = versionsComparisonInfo.DeletedNodes;
            // The appearance is refreshed once, after all the counts have been assigned.
            _compareOverlay.InvalidateAppearance();
        }

        public void ShowPanoramaPopup()
        {
            if (_panoramaPopup == null)
            {
                // HidePanoramaPopup is passed as the close callback, so closing the popup goes
                // through the same removal path; the popup is placed at 20,20.
                var p = new PanoramaPopup(_mainViewModel.RenderViewerViewModel, HidePanoramaPopup);
                p.Top = POPUP_MARGIN;
                p.Left = POPUP_MARGIN;
                Popups.Add(p);
                _panoramaPopup = p;
            }
            // Runs even when the panorama popup already exists.
            AdjustColorSourcePopupTop();
        }

        public void HidePanoramaPopup()
        {
            var popup = Popups.OfType<PanoramaPopup>().SingleOrDefault();
            if (popup != null)
            {
                Popups.Remove(popup);
            }
            _panoramaPopup = null;
            AdjustColorSourcePopupTop();
        }

        public void UpdateCloudSourcePanoramaPopup(PointCloudColorSource source)
        {
            // The popup is created on the first call, placed 20 from the right and stacked below
            // the telemetry popup.
            if (_cloudColorSourcePopup == null)
            {
                var p = new PointCloudColorSourcePopup(_mainViewModel.RenderViewerViewModel);
                p.Top = GetColorSourcePopupTop();
                p.Right = POPUP_MARGIN;
                Popups.Add(p);
                _cloudColorSourcePopup = p;
            }

            _cloudColorSourcePopup.CloudColorSource = source;
            // Visibility follows the popup's ShouldShowPopup, which is read after the new source
            // has been assigned.
            _cloudColorSourcePopup.Visibility = _cloudColorSourcePopup.ShouldShowPopup ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Dispose()
        {
            // Iterates over a snapshot, so changes to Popups during Hide cannot break the loop;
            // Clear then drops every entry.
            foreach (var popup in Popups.ToArray())
            {
                popup.Hide(true);
            }
            Popups.Clear();
        }

        public ProgressPopup ShowProgressIndicator()
        {
            // Reuses the existing indicator and always makes it visible with progress reset to 0.
            var popup = Popups.OfType<ProgressPopup>().SingleOrDefault();
            if (popup == null)
            {
                popup = new ProgressPopup();
                Popups.Add(popup);
            }
            
            popup.Visibility = Visibility.Visible;
            popup.Progress = 0;
            return popup;
        }

        public void HideProgressIndicator()
        {
            var popup = Popups.OfType<ProgressPopup>().SingleOrDefault();
            if (popup != null)
                Popups.Remove(popup);
        }

        private TelemetryPopup ShowTelemetryMethod()
        {
            // A new telemetry popup is placed at the current telemetry top, and an existing one is
            // simply made visible again.
            var popup = Popups.OfType<TelemetryPopup>().SingleOrDefault();
            if (popup == null)
            {
                popup = new TelemetryPopup();
                popup.Top = _telemetryOverlayTop;
                Popups.Add(popup);
            }
            popup.Visibility = Visibility.Visible;
            return popup;
        }
        
        private TelemetryPopup HideTelemetryMethod()
        {
            // Returns the removed popup, or null if none was shown.
            var popup = Popups.OfType<TelemetryPopup>().SingleOrDefault();
            if (popup != null)
                Popups.Remove(popup);

            return popup;
        }

        public void AdjustTelemetryPopupTop(bool isShowViewCube)
        {
            // Moves any existing telemetry popup to the new top, and the color source popup
            // follows it.
            _telemetryOverlayTop = isShowViewCube ? 100 : POPUP_MARGIN;
            var popup = Popups.OfType<TelemetryPopup>().SingleOrDefault();
            if (popup != null)
                popup.Top = _telemetryOverlayTop;
            AdjustColorSourcePopupTop();
        }

        private void AdjustColorSourcePopupTop()
        {
            var popup = Popups.OfType<PointCloudColorSourcePopup>().SingleOrDefault();
            if (popup != null)
                popup.Top = GetColorSourcePopupTop();
        }

        private double GetColorSourcePopupTop()
        {
            // For example, with the view cube hidden and a visible telemetry popup of height 80,
            // the top is 20 + 80 + 12 = 112; without telemetry it stays at 20 or 100.
            var top = _telemetryOverlayTop;
            var telemetryPopup = Popups.OfType<TelemetryPopup>().SingleOrDefault();
            if (_showTelemetry && telemetryPopup != null && telemetryPopup.Visibility == Visibility.Visible)
                top += telemetryPopup.Height + POPUP_GAP;
            return top;
        }
    }
}
