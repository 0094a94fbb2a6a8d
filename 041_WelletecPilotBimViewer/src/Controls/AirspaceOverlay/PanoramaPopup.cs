/*
 * Builds the toolbar shown over the viewer in panorama mode. It has two toggle items that hide the
 * panorama image or the point cloud, and a button that leaves panorama mode and closes the popup.
 * Each toggle only records its checked state in a field. UpdateVisibilityFlags then sends both
 * stored flags together to the scene through a disposable UpdateScene session, so changing one
 * toggle re-sends the last value of the other. PaletteOption separately turns a ColorRamp into a
 * frozen horizontal gradient brush that previews a palette.
 */
using System;
using Welletec.Prism.Commands;
using Welletec.Pilot.Theme.Controls;
using System.Collections.ObjectModel;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    internal sealed class PaletteOption
    {
        public string Id { get; }
        public string Name { get; }
        public string AutomationId { get; }
        public System.Windows.Media.Brush Preview { get; }

        public PaletteOption(string id, string name, ColorRamp ramp)
        {
            Id = id;
            // The automation id is the id with a fixed prefix, so palettes with distinct ids get
            // distinct automation ids.
            AutomationId = "PointCloudPalette_" + id;
            Name = name;

            // Start and end points at half height on the left and right edges make the gradient
            // run horizontally across the preview.
            var brush = new System.Windows.Media.LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0, 0.5),
                EndPoint = new System.Windows.Point(1, 0.5),
            };
            // Each ramp entry is a packed 32-bit ARGB value: the top byte is alpha, then red,
            // green and blue, each taken by shifting and truncating to a byte. Stops are spread
            // evenly from 0 to 1, so three colors land at offsets 0, 0.5 and 1.
            var colors = ramp.GetColors();
            for (var i = 0; i < colors.Length; i++)
            {
                var argb = colors[i];
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(
                    System.Windows.Media.Color.FromArgb(
                        (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb),
                    (double)i / (colors.Length - 1)));
            }
            // Freezing makes the brush unmodifiable, which lets WPF share it and use it across
            // threads.
            brush.Freeze();
            Preview = brush;
        }
    }

    public class PanoramaPopup : AirspaceOverlayPopupBase
    {
        private readonly RenderViewerViewModel _renderViewerViewModel;
        private readonly Action _hidePopup;
        /// <summary>
        /// Last checked states of the two toggles. Both start false, so nothing is hidden until a
        /// toggle is checked.
        /// </summary>
        private bool _hidePanoramaImage;
        private bool _hidePointCloud;

        public PanoramaPopup(RenderViewerViewModel renderViewerViewModel, Action hidePopup)
        {
            _renderViewerViewModel = renderViewerViewModel;
            _hidePopup = hidePopup;
            var items = new ObservableCollection<IToolbarItem>();
            var builder = new ToolbarBuilder(items);
            var tbiHidePanorama = new ToggleDelegateCommand(command => ToggleHidePanorama(command.IsChecked))
            {
                Icon = Icons.Instance.HidePanoramaIcon
            };
            builder
                .AddToggleItem("tbiHidePanorama")
                .WithStateCommand(tbiHidePanorama)
                .WithHint(Properties.Resources.HidePanoramaImage);

            var tbiHidePointCloud = new ToggleDelegateCommand(command => ToggleHidePointCloud(command.IsChecked))
            {
                Icon = Icons.Instance.HidePointCloudIcon
            };
            builder
                .AddToggleItem("tbiHidePointCloud")
                .WithStateCommand(tbiHidePointCloud)
                .WithHint(Properties.Resources.HidePointCloud);

            var exitPanoramaModeCommand = new DelegateCommand(ExitPanoramaMode)
            {
                Icon = Icons.Instance.ExitIcon
            };
            builder.AddButtonItem("tbiExitPanoramaMode").WithHint(Properties.Resources.ExitPanoramaMode).WithShowCaption(false).WithCommand(exitPanoramaModeCommand);
            ToolbarItems = items;
        }

        public ObservableCollection<IToolbarItem> ToolbarItems { get; }

        private void ExitPanoramaMode()
        {
            // The scene update session is disposed before the popup-hiding callback runs.
            using (var updateScene = _renderViewerViewModel.UpdateScene(false))
                updateScene.ExitPanoramaMode();
            _hidePopup();
        }

        private void ToggleHidePointCloud(bool hidePointCloud)
        {
            _hidePointCloud = hidePointCloud;
            UpdateVisibilityFlags();
        }

        private void ToggleHidePanorama(bool hidePanorama)
        {
            _hidePanoramaImage = hidePanorama;
            UpdateVisibilityFlags();
        }

        /// <summary>
        /// Both flags are always sent as a pair because SetPanoramaVisibilityFlags takes them
        /// together.
        /// </summary>
        private void UpdateVisibilityFlags()
        {
            using (var updateScene = _renderViewerViewModel.UpdateScene(false))
            {
                updateScene.SetPanoramaVisibilityFlags(_hidePanoramaImage, _hidePointCloud);
            }
        }
    }
}
