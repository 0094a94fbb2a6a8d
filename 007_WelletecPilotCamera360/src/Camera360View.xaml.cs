/*
 * Code-behind for a view with two panorama controls that stay in step, plus a resizable preview
 * panel whose size and grid layout are saved between sessions. Moving or zooming either panorama
 * copies the change to the other one and reports the new theta or horizontal field of view to the
 * camera position service. Saved settings are restored at the end of the constructor and written
 * back when the view unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Camera360
{
    public partial class Camera360View : ISupportSettingsSerialization
    {
        private Cursor _cursor;

        public Camera360View(ICameraPositionService cameraPositionService)
        {
            InitializeComponent();

            Unloaded += OnUnloaded;

            firstPanoramaControl.CameraPositionMoved += (sender, args) =>
            {
                secondPanoramaControl.SyncMove(args.Theta, args.Phi);
                cameraPositionService.SetTheta(args.Theta);
            };

            firstPanoramaControl.Zoomed += (sender, args) =>
            {
                secondPanoramaControl.SyncZoom(args.Delta);
                // Reports the zoomed control's resulting Hfov rather than the zoom delta.
                cameraPositionService.SetFieldOfView(firstPanoramaControl.Hfov);
            };

            secondPanoramaControl.CameraPositionMoved += (sender, args) =>
            {
                firstPanoramaControl.SyncMove(args.Theta, args.Phi);
                cameraPositionService.SetTheta(args.Theta);
            };

            secondPanoramaControl.Zoomed += (sender, args) =>
            {
                firstPanoramaControl.SyncZoom(args.Delta);
                cameraPositionService.SetFieldOfView(secondPanoramaControl.Hfov);
            };

            // Runs after InitializeComponent so that panoramaGrid exists when the PanoramaGridInfo
            // setter applies a restored layout.
            SettingsSerializer.Current.Restore(this);
        }

        [SerializableSetting]
        public GridInfoS PanoramaGridInfo
        {
            get { return GridInfoS.FromGrid(panoramaGrid); }
            set { GridInfoS.ApplyToGrid(panoramaGrid, value); }
        }

        [SerializableSetting]
        public double XpsViewerWidth { get; set; }

        [SerializableSetting]
        public double XpsViewerHeight { get; set; }

        public string UniqueName => "Camera360MainView";

        private void OnResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            var newHeight = planPreviewLayoutRoot.Height + e.VerticalChange;
            var newWidth = planPreviewLayoutRoot.Width + e.HorizontalChange;

            // Falls back to MinWidth unless ActualWidth plus the new width exceeds it, e.g.
            // ActualWidth 270 and newWidth -330 give -60, so MinWidth is used.
            newWidth = planPreviewLayoutRoot.ActualWidth + newWidth > planPreviewLayoutRoot.MinWidth ? newWidth : planPreviewLayoutRoot.MinWidth;
            newHeight = planPreviewLayoutRoot.ActualHeight + newHeight > planPreviewLayoutRoot.MinHeight ? newHeight : planPreviewLayoutRoot.MinHeight;

            // Kept in the serializable properties so that OnUnloaded saves the dragged size.
            XpsViewerWidth = newWidth;
            XpsViewerHeight = newHeight;

            planPreviewLayoutRoot.Width = XpsViewerWidth;
            planPreviewLayoutRoot.Height = XpsViewerHeight;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Save(this);
        }

        private void OnResizeThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            // Remembers the current cursor so OnResizeThumbDragCompleted can put it back.
            _cursor = Cursor;
            Cursor = Cursors.SizeNWSE;
        }

        private void OnResizeThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            Cursor = _cursor;
        }

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
            // Fallback values used when no saved setting exists.
            defaultValuesByName[nameof(XpsViewerHeight)] = 200;
            defaultValuesByName[nameof(XpsViewerWidth)] = 270;

            // Unlike the indexer assignments above, Add throws if the key is already present.
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(panoramaGrid));
        }

        public bool Convert(ref object value, int version)
        {
            // Returns false for every version and leaves value unchanged.
            return false;
        }
    }
}
