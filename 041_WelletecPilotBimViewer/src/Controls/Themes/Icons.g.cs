#pragma warning disable 1591

namespace Welletec.Pilot.BimViewer.Controls.Themes {
    /// <summary>
    /// Icons
    /// </summary>
    public partial class Icons : global::System.Windows.ResourceDictionary, System.Windows.Markup.IComponentConnector {
        public static Icons Instance { get; } = new Icons();
        #pragma warning disable CS0654
        internal global::System.Windows.Media.GeometryDrawing path18742_0_0;
        internal global::System.Windows.Media.DrawingGroup DrawingLayer;
        #pragma warning restore CS0654

        private bool _contentLoaded;
        
        private readonly global::System.Collections.Generic.Dictionary<string, global::System.Windows.Media.ImageSource> _icons = new global::System.Collections.Generic.Dictionary<string, global::System.Windows.Media.ImageSource>();
        
        public Icons() {
            this.InitializeComponent();
        }

        private global::System.Windows.Media.ImageSource GetIcon(string name)
        {
            global::System.Windows.Media.ImageSource icon;
            if (!_icons.TryGetValue(name, out icon)) {
                icon = (global::System.Windows.Media.ImageSource)this[name];
                _icons[name] = icon;
            }

            return icon;
        }
        
        public global::System.Windows.Media.ImageSource SettingsIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SettingsIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ShowVersionsIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ShowVersionsIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource VisibleObjectItemIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["VisibleObjectItemIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HiddenObjectItemIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HiddenObjectItemIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CancelIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CancelIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource RepeatIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RepeatIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource RewriteSearchSetIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RewriteSearchSetIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CompareIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CompareIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CompareObjectWithIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CompareObjectWithIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ZoomToFitIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ZoomToFitIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ZoomToFitSelectedIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ZoomToFitSelectedIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource TakeScreenShootIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["TakeScreenShootIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ChevronLeftIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ChevronLeftIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ChevronDoubleLeftIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ChevronDoubleLeftIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ChevronRightIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ChevronRightIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ChevronDoubleRightIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ChevronDoubleRightIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddViewPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["AddViewPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource UpdateViewPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["UpdateViewPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ModelViewpointsIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ModelViewpointsIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource GoToModelViewpointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["GoToModelViewpointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddNewRemark
        {
            get { return (global::System.Windows.Media.ImageSource)this["AddNewRemark"]; }
        }
        
        public global::System.Windows.Media.ImageSource OpenSourceFileLocationIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["OpenSourceFileLocationIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource OpenWithIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["OpenWithIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource BimViewerIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["BimViewerIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource BimManagerIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["BimManagerIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ToggleHiddenNodesVisibilityIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ToggleHiddenNodesVisibilityIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ToggleRemarksVisibilityIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ToggleRemarksVisibilityIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource IssueNodesIsolationModeHide
        {
            get { return (global::System.Windows.Media.ImageSource)this["IssueNodesIsolationModeHide"]; }
        }
        
        public global::System.Windows.Media.ImageSource IssueNodesIsolationModeDim
        {
            get { return (global::System.Windows.Media.ImageSource)this["IssueNodesIsolationModeDim"]; }
        }
        
        public global::System.Windows.Media.ImageSource ResetHiddenNodesIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ResetHiddenNodesIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddClipPlaneIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["AddClipPlaneIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddClipBoxIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["AddClipBoxIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MoveByGizmoIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MoveByGizmoIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource InvertClipPlaneIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["InvertClipPlaneIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolsMenuIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolsMenuIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolTwoPointsIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolTwoPointsIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolEdgesIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolEdgesIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolPointAndPlaneIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolPointAndPlaneIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolCoordinatesIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolCoordinatesIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolTwoPlanesIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolTwoPlanesIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolAreaIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolAreaIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolVolumeIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolVolumeIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurementToolTriangleIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurementToolTriangleIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CopyIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CopyIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource DeleteSelectedIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["DeleteSelectedIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CollisionsDetectorIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CollisionsDetectorIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddNewJournalIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["AddNewJournalIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource IssuesZoomToFitModeObjectsIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["IssuesZoomToFitModeObjectsIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource IssuesZoomToFitModeClashIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["IssuesZoomToFitModeClashIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PanPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PanPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurePointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurePointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource MeasurePointIcon2
        {
            get { return (global::System.Windows.Media.ImageSource)this["MeasurePointIcon2"]; }
        }
        
        public global::System.Windows.Media.ImageSource HoverEdgePointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HoverEdgePointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HoverPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HoverPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HelperPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HelperPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HelperPointHoverIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HelperPointHoverIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HelperPointSelectedIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HelperPointSelectedIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource DragPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["DragPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SnapEdgePointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SnapEdgePointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SnapEdgeMiddleIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SnapEdgeMiddleIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SnapEdgeNormalIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SnapEdgeNormalIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SnapPointOnEdgeIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SnapPointOnEdgeIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SnapCloudPointIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SnapCloudPointIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource QuestionIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["QuestionIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource RealViewIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RealViewIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource GeoDataSourceIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["GeoDataSourceIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CameraPositionIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CameraPositionIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource FieldOfViewIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["FieldOfViewIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource OpenPhotoIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["OpenPhotoIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ToggleRealViewObjectsVisibility
        {
            get { return (global::System.Windows.Media.ImageSource)this["ToggleRealViewObjectsVisibility"]; }
        }
        
        public global::System.Windows.Media.ImageSource PhotoHasMetadataIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PhotoHasMetadataIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PhotoNoMetadataIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PhotoNoMetadataIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PhotoNoThumbnailIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PhotoNoThumbnailIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource FolderIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["FolderIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource UpFolderIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["UpFolderIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PhotoLoadingIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PhotoLoadingIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource UnloadIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["UnloadIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource UnloadedStateIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["UnloadedStateIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PartiallyUnloadedStateIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["partiallyUnloaded"]; }
        }
        
        public global::System.Windows.Media.ImageSource RebuildStateIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RebuildStateIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource WarningStateIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["WarningStateIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource LoadIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["LoadIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ShortcutModelPartIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ShortcutModelPartIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource VirtualOriginIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["VirtualOriginIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource LoupeIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["LoupeIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CreateSearchItemToolbarIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CreateSearchItemToolbarIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SearchSetsTabIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["SearchSetsTabIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ImportSearchSetIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ImportSearchSetIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ExportSearchSetIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ExportSearchSetIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource RunSearchSetIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RunSearchSetIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource SchemeGroup
        {
            get { return (global::System.Windows.Media.ImageSource)this["schemeGroup"]; }
        }
        
        public global::System.Windows.Media.ImageSource AnalyticScheme
        {
            get { return (global::System.Windows.Media.ImageSource)this["analyticScheme"]; }
        }
        
        public global::System.Windows.Media.ImageSource AnalyticFolder
        {
            get { return (global::System.Windows.Media.ImageSource)this["analyticFolder"]; }
        }
        
        public global::System.Windows.Media.ImageSource OpenDashboard
        {
            get { return (global::System.Windows.Media.ImageSource)this["openDashboard"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddInformationModelCheckFolder
        {
            get { return (global::System.Windows.Media.ImageSource)this["addInformationModelCheckFolder"]; }
        }
        
        public global::System.Windows.Media.ImageSource AddInformationModelCheck
        {
            get { return (global::System.Windows.Media.ImageSource)this["addInformationModelCheck"]; }
        }
        
        public global::System.Windows.Media.ImageSource InformationModelCheck
        {
            get { return (global::System.Windows.Media.ImageSource)this["informationModelCheck"]; }
        }
        
        public global::System.Windows.Media.ImageSource AnalyticScheme_Export
        {
            get { return (global::System.Windows.Media.ImageSource)this["analyticScheme_Export"]; }
        }
        
        public global::System.Windows.Media.ImageSource AnalyticScheme_Import
        {
            get { return (global::System.Windows.Media.ImageSource)this["analyticScheme_Import"]; }
        }
        
        public global::System.Windows.Media.ImageSource RunAnalysis
        {
            get { return (global::System.Windows.Media.ImageSource)this["runAnalysis"]; }
        }
        
        public global::System.Windows.Media.ImageSource SearchSetFolder
        {
            get { return (global::System.Windows.Media.ImageSource)this["searchSetFolder"]; }
        }
        
        public global::System.Windows.Media.ImageSource ImportConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["importConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource ExportConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["exportConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource CopyConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["copyConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource PasteConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["pasteConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource SelectAllConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["selectAllConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource DeselectAllConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["deselectAllConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource CollapseConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["collapseConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource ExpandConditions
        {
            get { return (global::System.Windows.Media.ImageSource)this["expandConditions"]; }
        }
        
        public global::System.Windows.Media.ImageSource SearchSetExport
        {
            get { return (global::System.Windows.Media.ImageSource)this["searchSetExport"]; }
        }
        
        public global::System.Windows.Media.ImageSource SwitchConflicts
        {
            get { return (global::System.Windows.Media.ImageSource)this["switchConflicts"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrush
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrush"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrushYes
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrushYes"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrushNo
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrushNo"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrushAdd
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrushAdd"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrushMinus
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrushMinus"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBrushTest
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBrushTest"]; }
        }
        
        public global::System.Windows.Media.ImageSource StylePalette
        {
            get { return (global::System.Windows.Media.ImageSource)this["StylePalette"]; }
        }
        
        public global::System.Windows.Media.ImageSource StylePaletteFolder
        {
            get { return (global::System.Windows.Media.ImageSource)this["StylePaletteFolder"]; }
        }
        
        public global::System.Windows.Media.ImageSource StylePaletteList
        {
            get { return (global::System.Windows.Media.ImageSource)this["StylePaletteList"]; }
        }
        
        public global::System.Windows.Media.ImageSource Hide
        {
            get { return (global::System.Windows.Media.ImageSource)this["Hide"]; }
        }
        
        public global::System.Windows.Media.ImageSource StyleBucket
        {
            get { return (global::System.Windows.Media.ImageSource)this["StyleBucket"]; }
        }
        
        public global::System.Windows.Media.ImageSource MoveIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["MoveIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource RotateIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["RotateIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource AlignIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["AlignIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource PanoramaModeIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["PanoramaModeIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource ExitIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["ExitIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HidePanoramaIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HidePanoramaIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource HidePointCloudIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["HidePointCloudIcon"]; }
        }
        
        public global::System.Windows.Media.ImageSource CloudColorSourcesIcon
        {
            get { return (global::System.Windows.Media.ImageSource)this["CloudColorSourcesIcon"]; }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Welletec.Pilot.Desktop;component/041/Controls/Themes/Icons.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\Themes\Icons.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 8142 "..\..\..\Controls\Themes\Icons.xaml"
            this.path18742_0_0 = ((System.Windows.Media.GeometryDrawing)(target));
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 8165 "..\..\..\Controls\Themes\Icons.xaml"
            this.DrawingLayer = ((System.Windows.Media.DrawingGroup)(target));
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
