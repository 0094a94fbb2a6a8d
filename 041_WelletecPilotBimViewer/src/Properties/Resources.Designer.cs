namespace Welletec.Pilot.BimViewer.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletec.Pilot.BimViewer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AbsoluteTolerance {
            get {
                return ResourceManager.GetString("AbsoluteTolerance", resourceCulture);
            }
        }
        
        public static string ActualizationOfPartOfTheConsolidatedModel {
            get {
                return ResourceManager.GetString("ActualizationOfPartOfTheConsolidatedModel", resourceCulture);
            }
        }
        
        public static string AcuteAngle {
            get {
                return ResourceManager.GetString("AcuteAngle", resourceCulture);
            }
        }
        
        public static string AddedCaption {
            get {
                return ResourceManager.GetString("AddedCaption", resourceCulture);
            }
        }
        
        public static string AddFilter {
            get {
                return ResourceManager.GetString("AddFilter", resourceCulture);
            }
        }
        
        public static string AddHeader {
            get {
                return ResourceManager.GetString("AddHeader", resourceCulture);
            }
        }
        
        public static string Additional {
            get {
                return ResourceManager.GetString("Additional", resourceCulture);
            }
        }
        
        public static string AdditionalItemsCaption {
            get {
                return ResourceManager.GetString("AdditionalItemsCaption", resourceCulture);
            }
        }
        
        public static string AddObjectRelationDialogCaption {
            get {
                return ResourceManager.GetString("AddObjectRelationDialogCaption", resourceCulture);
            }
        }
        
        public static string AddRemark {
            get {
                return ResourceManager.GetString("AddRemark", resourceCulture);
            }
        }
        
        public static string AddSearchSetTitle {
            get {
                return ResourceManager.GetString("AddSearchSetTitle", resourceCulture);
            }
        }
        
        public static string AlignModelPart {
            get {
                return ResourceManager.GetString("AlignModelPart", resourceCulture);
            }
        }
        
        public static string AllSurfaceTypes {
            get {
                return ResourceManager.GetString("AllSurfaceTypes", resourceCulture);
            }
        }
        
        public static string AlwaysTransparentWindowMaterial {
            get {
                return ResourceManager.GetString("AlwaysTransparentWindowMaterial", resourceCulture);
            }
        }
        
        public static string AmbientOcclusion {
            get {
                return ResourceManager.GetString("AmbientOcclusion", resourceCulture);
            }
        }
        
        public static string AnalyticalSurfaceTypes {
            get {
                return ResourceManager.GetString("AnalyticalSurfaceTypes", resourceCulture);
            }
        }
        
        public static string AnalyticSchemasSummary {
            get {
                return ResourceManager.GetString("AnalyticSchemasSummary", resourceCulture);
            }
        }
        
        public static string AndDescription {
            get {
                return ResourceManager.GetString("AndDescription", resourceCulture);
            }
        }
        
        public static string AngleMeasurementUnitDegree {
            get {
                return ResourceManager.GetString("AngleMeasurementUnitDegree", resourceCulture);
            }
        }
        
        public static string AngleMeasurementUnitRadian {
            get {
                return ResourceManager.GetString("AngleMeasurementUnitRadian", resourceCulture);
            }
        }
        
        public static string AngleMeasurementUnitsTitle {
            get {
                return ResourceManager.GetString("AngleMeasurementUnitsTitle", resourceCulture);
            }
        }
        
        public static string AntiAliasing {
            get {
                return ResourceManager.GetString("AntiAliasing", resourceCulture);
            }
        }
        
        public static string AnyDescription {
            get {
                return ResourceManager.GetString("AnyDescription", resourceCulture);
            }
        }
        
        public static string AnySepDescription {
            get {
                return ResourceManager.GetString("AnySepDescription", resourceCulture);
            }
        }
        
        public static string ApplyChanges {
            get {
                return ResourceManager.GetString("ApplyChanges", resourceCulture);
            }
        }
        
        public static string ApplyStyle {
            get {
                return ResourceManager.GetString("ApplyStyle", resourceCulture);
            }
        }
        
        public static string ApplyStyleTitle {
            get {
                return ResourceManager.GetString("ApplyStyleTitle", resourceCulture);
            }
        }
        
        public static string AttachmentDate {
            get {
                return ResourceManager.GetString("AttachmentDate", resourceCulture);
            }
        }
        
        public static string AttributeArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("AttributeArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string AttributeArgumentTokenError {
            get {
                return ResourceManager.GetString("AttributeArgumentTokenError", resourceCulture);
            }
        }
        
        public static string AttributeCommaTokenHint {
            get {
                return ResourceManager.GetString("AttributeCommaTokenHint", resourceCulture);
            }
        }
        
        public static string AttributeDefinedDescription {
            get {
                return ResourceManager.GetString("AttributeDefinedDescription", resourceCulture);
            }
        }
        
        public static string AttributeDescription {
            get {
                return ResourceManager.GetString("AttributeDescription", resourceCulture);
            }
        }
        
        public static string AttributesModifiedCaption {
            get {
                return ResourceManager.GetString("AttributesModifiedCaption", resourceCulture);
            }
        }
        
        public static string AttributeTokenAlias {
            get {
                return ResourceManager.GetString("AttributeTokenAlias", resourceCulture);
            }
        }
        
        public static string AttributeTokenAliasHint {
            get {
                return ResourceManager.GetString("AttributeTokenAliasHint", resourceCulture);
            }
        }
        
        public static string AuthorArgumentTokenError {
            get {
                return ResourceManager.GetString("AuthorArgumentTokenError", resourceCulture);
            }
        }
        
        public static string Automatic {
            get {
                return ResourceManager.GetString("Automatic", resourceCulture);
            }
        }
        
        public static string AutomaticProcessing {
            get {
                return ResourceManager.GetString("AutomaticProcessing", resourceCulture);
            }
        }
        
        public static string Axes {
            get {
                return ResourceManager.GetString("Axes", resourceCulture);
            }
        }
        
        public static string BBoxInsteadOfObjects {
            get {
                return ResourceManager.GetString("BBoxInsteadOfObjects", resourceCulture);
            }
        }
        
        public static string BimGroupTitle {
            get {
                return ResourceManager.GetString("BimGroupTitle", resourceCulture);
            }
        }
        
        public static string BimManagerNewTabButtonHint {
            get {
                return ResourceManager.GetString("BimManagerNewTabButtonHint", resourceCulture);
            }
        }
        
        public static string BimManagerTabTitle {
            get {
                return ResourceManager.GetString("BimManagerTabTitle", resourceCulture);
            }
        }
        
        public static string BimModekCheckTotallIssues {
            get {
                return ResourceManager.GetString("BimModekCheckTotallIssues", resourceCulture);
            }
        }
        
        public static string BimModelCheckApplicabilityTitle {
            get {
                return ResourceManager.GetString("BimModelCheckApplicabilityTitle", resourceCulture);
            }
        }
        
        public static string BimModelCheckerRunning {
            get {
                return ResourceManager.GetString("BimModelCheckerRunning", resourceCulture);
            }
        }
        
        public static string BimModelCheckRequirementsTabTitle {
            get {
                return ResourceManager.GetString("BimModelCheckRequirementsTabTitle", resourceCulture);
            }
        }
        
        public static string BimModelChecRquirenmetsTitle {
            get {
                return ResourceManager.GetString("BimModelChecRquirenmetsTitle", resourceCulture);
            }
        }
        
        public static string BImObjectAddedHeader {
            get {
                return ResourceManager.GetString("BImObjectAddedHeader", resourceCulture);
            }
        }
        
        public static string BImObjectDeletedHeader {
            get {
                return ResourceManager.GetString("BImObjectDeletedHeader", resourceCulture);
            }
        }
        
        public static string BImObjectModifiedHeader {
            get {
                return ResourceManager.GetString("BImObjectModifiedHeader", resourceCulture);
            }
        }
        
        public static string BimServerComponentName {
            get {
                return ResourceManager.GetString("BimServerComponentName", resourceCulture);
            }
        }
        
        public static string BimViewerNewTabButtonHint {
            get {
                return ResourceManager.GetString("BimViewerNewTabButtonHint", resourceCulture);
            }
        }
        
        public static string BimViewerTabTitle {
            get {
                return ResourceManager.GetString("BimViewerTabTitle", resourceCulture);
            }
        }
        
        public static string BuildReportForModel {
            get {
                return ResourceManager.GetString("BuildReportForModel", resourceCulture);
            }
        }
        
        public static string BuildReportForSelectedModelParts {
            get {
                return ResourceManager.GetString("BuildReportForSelectedModelParts", resourceCulture);
            }
        }
        
        public static string CameraAnimation {
            get {
                return ResourceManager.GetString("CameraAnimation", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CancelChangesModelViewpoint {
            get {
                return ResourceManager.GetString("CancelChangesModelViewpoint", resourceCulture);
            }
        }
        
        public static string CancelProcessingCommandCaption {
            get {
                return ResourceManager.GetString("CancelProcessingCommandCaption", resourceCulture);
            }
        }
        
        public static string CancelString {
            get {
                return ResourceManager.GetString("CancelString", resourceCulture);
            }
        }
        
        public static string CancelValidation {
            get {
                return ResourceManager.GetString("CancelValidation", resourceCulture);
            }
        }
        
        public static string ChangeColor {
            get {
                return ResourceManager.GetString("ChangeColor", resourceCulture);
            }
        }
        
        public static string ChangeColorTitle {
            get {
                return ResourceManager.GetString("ChangeColorTitle", resourceCulture);
            }
        }
        
        public static string ChangeKindAdded {
            get {
                return ResourceManager.GetString("ChangeKindAdded", resourceCulture);
            }
        }
        
        public static string ChangeKindDeleted {
            get {
                return ResourceManager.GetString("ChangeKindDeleted", resourceCulture);
            }
        }
        
        public static string ChangeKindModified {
            get {
                return ResourceManager.GetString("ChangeKindModified", resourceCulture);
            }
        }
        
        public static string ChangeOrderDowm {
            get {
                return ResourceManager.GetString("ChangeOrderDowm", resourceCulture);
            }
        }
        
        public static string ChangeOrderUp {
            get {
                return ResourceManager.GetString("ChangeOrderUp", resourceCulture);
            }
        }
        
        public static string ChatsTitle {
            get {
                return ResourceManager.GetString("ChatsTitle", resourceCulture);
            }
        }
        
        public static string CheckConditionsMoving {
            get {
                return ResourceManager.GetString("CheckConditionsMoving", resourceCulture);
            }
        }
        
        public static string ChecksHeader {
            get {
                return ResourceManager.GetString("ChecksHeader", resourceCulture);
            }
        }
        
        public static string CheckSpacesTitle {
            get {
                return ResourceManager.GetString("CheckSpacesTitle", resourceCulture);
            }
        }
        
        public static string CheckVoidsTitle {
            get {
                return ResourceManager.GetString("CheckVoidsTitle", resourceCulture);
            }
        }
        
        public static string ChooseProgram {
            get {
                return ResourceManager.GetString("ChooseProgram", resourceCulture);
            }
        }
        
        public static string ClearCacheForBim {
            get {
                return ResourceManager.GetString("ClearCacheForBim", resourceCulture);
            }
        }
        
        public static string ClearString {
            get {
                return ResourceManager.GetString("ClearString", resourceCulture);
            }
        }
        
        public static string CloudPointsBudget {
            get {
                return ResourceManager.GetString("CloudPointsBudget", resourceCulture);
            }
        }
        
        public static string CloudPointSize {
            get {
                return ResourceManager.GetString("CloudPointSize", resourceCulture);
            }
        }
        
        public static string CoefficientPropertyName {
            get {
                return ResourceManager.GetString("CoefficientPropertyName", resourceCulture);
            }
        }
        
        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        public static string CollisionsCategory {
            get {
                return ResourceManager.GetString("CollisionsCategory", resourceCulture);
            }
        }
        
        public static string CollisionsDetectionStateOnlyFormatString {
            get {
                return ResourceManager.GetString("CollisionsDetectionStateOnlyFormatString", resourceCulture);
            }
        }
        
        public static string CollisionsDetectorHeader {
            get {
                return ResourceManager.GetString("CollisionsDetectorHeader", resourceCulture);
            }
        }
        
        public static string CollisionsDetectorIssuesCountFormatString {
            get {
                return ResourceManager.GetString("CollisionsDetectorIssuesCountFormatString", resourceCulture);
            }
        }
        
        public static string CollisionsDetectorProcessErrorFormatString {
            get {
                return ResourceManager.GetString("CollisionsDetectorProcessErrorFormatString", resourceCulture);
            }
        }
        
        public static string CollisionsDetectorTasksTabTitle {
            get {
                return ResourceManager.GetString("CollisionsDetectorTasksTabTitle", resourceCulture);
            }
        }
        
        public static string CollisionsDetectorTotalIssuesCountFormatString {
            get {
                return ResourceManager.GetString("CollisionsDetectorTotalIssuesCountFormatString", resourceCulture);
            }
        }
        
        public static string CollisionsJournalBuildReport {
            get {
                return ResourceManager.GetString("CollisionsJournalBuildReport", resourceCulture);
            }
        }
        
        public static string CollisionsTabTitle {
            get {
                return ResourceManager.GetString("CollisionsTabTitle", resourceCulture);
            }
        }
        
        public static string CollisionsValidationSettings {
            get {
                return ResourceManager.GetString("CollisionsValidationSettings", resourceCulture);
            }
        }
        
        public static string CollisionsZoomToFitMode {
            get {
                return ResourceManager.GetString("CollisionsZoomToFitMode", resourceCulture);
            }
        }
        
        public static string CollisionsZoomToFitModeIntersection {
            get {
                return ResourceManager.GetString("CollisionsZoomToFitModeIntersection", resourceCulture);
            }
        }
        
        public static string CollisionsZoomToFitModeObject {
            get {
                return ResourceManager.GetString("CollisionsZoomToFitModeObject", resourceCulture);
            }
        }
        
        public static string CommandDecreaseSortPriorityCaption {
            get {
                return ResourceManager.GetString("CommandDecreaseSortPriorityCaption", resourceCulture);
            }
        }
        
        public static string CommandIncreaseSortPriorityCaption {
            get {
                return ResourceManager.GetString("CommandIncreaseSortPriorityCaption", resourceCulture);
            }
        }
        
        public static string CommonPropertiesFormatString {
            get {
                return ResourceManager.GetString("CommonPropertiesFormatString", resourceCulture);
            }
        }
        
        public static string CommonSettings {
            get {
                return ResourceManager.GetString("CommonSettings", resourceCulture);
            }
        }
        
        public static string Compare {
            get {
                return ResourceManager.GetString("Compare", resourceCulture);
            }
        }
        
        public static string ComparedModelPartsCaption {
            get {
                return ResourceManager.GetString("ComparedModelPartsCaption", resourceCulture);
            }
        }
        
        public static string CompareSettings {
            get {
                return ResourceManager.GetString("CompareSettings", resourceCulture);
            }
        }
        
        public static string CompareWithHeader {
            get {
                return ResourceManager.GetString("CompareWithHeader", resourceCulture);
            }
        }
        
        public static string Component {
            get {
                return ResourceManager.GetString("Component", resourceCulture);
            }
        }
        
        public static string ComponentRequestException {
            get {
                return ResourceManager.GetString("ComponentRequestException", resourceCulture);
            }
        }
        
        public static string ConflictsMarkToolTip {
            get {
                return ResourceManager.GetString("ConflictsMarkToolTip", resourceCulture);
            }
        }
        
        public static string ConnectedVersionFormatString {
            get {
                return ResourceManager.GetString("ConnectedVersionFormatString", resourceCulture);
            }
        }
        
        public static string ConsiderWeakIntersectionsBefore {
            get {
                return ResourceManager.GetString("ConsiderWeakIntersectionsBefore", resourceCulture);
            }
        }
        
        public static string Conversion {
            get {
                return ResourceManager.GetString("Conversion", resourceCulture);
            }
        }
        
        public static string CoordinationTitle {
            get {
                return ResourceManager.GetString("CoordinationTitle", resourceCulture);
            }
        }
        
        public static string CopyCheckConditions {
            get {
                return ResourceManager.GetString("CopyCheckConditions", resourceCulture);
            }
        }
        
        public static string CopyCommandCaption {
            get {
                return ResourceManager.GetString("CopyCommandCaption", resourceCulture);
            }
        }
        
        public static string CopyLinkCommandCaption {
            get {
                return ResourceManager.GetString("CopyLinkCommandCaption", resourceCulture);
            }
        }
        
        public static string CopySearchItem {
            get {
                return ResourceManager.GetString("CopySearchItem", resourceCulture);
            }
        }
        
        public static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        public static string CreateClipBox {
            get {
                return ResourceManager.GetString("CreateClipBox", resourceCulture);
            }
        }
        
        public static string CreateClipPlane {
            get {
                return ResourceManager.GetString("CreateClipPlane", resourceCulture);
            }
        }
        
        public static string CreatedByStringFormat {
            get {
                return ResourceManager.GetString("CreatedByStringFormat", resourceCulture);
            }
        }
        
        public static string CreateJournal {
            get {
                return ResourceManager.GetString("CreateJournal", resourceCulture);
            }
        }
        
        public static string CreateModelViewpoint {
            get {
                return ResourceManager.GetString("CreateModelViewpoint", resourceCulture);
            }
        }
        
        public static string CreateStyle {
            get {
                return ResourceManager.GetString("CreateStyle", resourceCulture);
            }
        }
        
        public static string Creation {
            get {
                return ResourceManager.GetString("Creation", resourceCulture);
            }
        }
        
        public static string CutCommadCaption {
            get {
                return ResourceManager.GetString("CutCommadCaption", resourceCulture);
            }
        }
        
        public static string CutSearchItem {
            get {
                return ResourceManager.GetString("CutSearchItem", resourceCulture);
            }
        }
        
        public static string CylindricalObjectsDetalizationLevel {
            get {
                return ResourceManager.GetString("CylindricalObjectsDetalizationLevel", resourceCulture);
            }
        }
        
        public static string DataLoadingHeader {
            get {
                return ResourceManager.GetString("DataLoadingHeader", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("DateArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string DateAttributeGreaterHint {
            get {
                return ResourceManager.GetString("DateAttributeGreaterHint", resourceCulture);
            }
        }
        
        public static string DateAttributeLessHint {
            get {
                return ResourceManager.GetString("DateAttributeLessHint", resourceCulture);
            }
        }
        
        public static string DateDateArgumentTokenError {
            get {
                return ResourceManager.GetString("DateDateArgumentTokenError", resourceCulture);
            }
        }
        
        public static string DateMonthArgumentTokenError {
            get {
                return ResourceManager.GetString("DateMonthArgumentTokenError", resourceCulture);
            }
        }
        
        public static string DateMonthDaySeparatorTokenHint {
            get {
                return ResourceManager.GetString("DateMonthDaySeparatorTokenHint", resourceCulture);
            }
        }
        
        public static string DateTextArgumentTokenError {
            get {
                return ResourceManager.GetString("DateTextArgumentTokenError", resourceCulture);
            }
        }
        
        public static string DateTokenCommaHint {
            get {
                return ResourceManager.GetString("DateTokenCommaHint", resourceCulture);
            }
        }
        
        public static string DateTokenPresetLastMounth {
            get {
                return ResourceManager.GetString("DateTokenPresetLastMounth", resourceCulture);
            }
        }
        
        public static string DateTokenPresetLastWeek {
            get {
                return ResourceManager.GetString("DateTokenPresetLastWeek", resourceCulture);
            }
        }
        
        public static string DateTokenPresetLastYear {
            get {
                return ResourceManager.GetString("DateTokenPresetLastYear", resourceCulture);
            }
        }
        
        public static string DateTokenPresetThisMounth {
            get {
                return ResourceManager.GetString("DateTokenPresetThisMounth", resourceCulture);
            }
        }
        
        public static string DateTokenPresetThisWeek {
            get {
                return ResourceManager.GetString("DateTokenPresetThisWeek", resourceCulture);
            }
        }
        
        public static string DateTokenPresetThisYear {
            get {
                return ResourceManager.GetString("DateTokenPresetThisYear", resourceCulture);
            }
        }
        
        public static string DateTokenPresetToday {
            get {
                return ResourceManager.GetString("DateTokenPresetToday", resourceCulture);
            }
        }
        
        public static string DateTokenPresetYesterday {
            get {
                return ResourceManager.GetString("DateTokenPresetYesterday", resourceCulture);
            }
        }
        
        public static string DateTokenRangeHint {
            get {
                return ResourceManager.GetString("DateTokenRangeHint", resourceCulture);
            }
        }
        
        public static string DateYearArgumentTokenError {
            get {
                return ResourceManager.GetString("DateYearArgumentTokenError", resourceCulture);
            }
        }
        
        public static string DateYearListTokenHint {
            get {
                return ResourceManager.GetString("DateYearListTokenHint", resourceCulture);
            }
        }
        
        public static string DateYearMonthSeparatorTokenHint {
            get {
                return ResourceManager.GetString("DateYearMonthSeparatorTokenHint", resourceCulture);
            }
        }
        
        public static string DateYearTokenHint {
            get {
                return ResourceManager.GetString("DateYearTokenHint", resourceCulture);
            }
        }
        
        public static string DeleteConfirmationTitle {
            get {
                return ResourceManager.GetString("DeleteConfirmationTitle", resourceCulture);
            }
        }
        
        public static string DeletedCaption {
            get {
                return ResourceManager.GetString("DeletedCaption", resourceCulture);
            }
        }
        
        public static string DeletedType {
            get {
                return ResourceManager.GetString("DeletedType", resourceCulture);
            }
        }
        
        public static string DeleteJournalConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteJournalConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteMultipleJournalsConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteMultipleJournalsConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteMultipleRemarksConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteMultipleRemarksConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteMultipleViewPointsConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteMultipleViewPointsConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteRemarkConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteRemarkConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteSearchItemConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteSearchItemConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string DeleteSelectedClipPlane {
            get {
                return ResourceManager.GetString("DeleteSelectedClipPlane", resourceCulture);
            }
        }
        
        public static string DeleteSelectedMeasureTool {
            get {
                return ResourceManager.GetString("DeleteSelectedMeasureTool", resourceCulture);
            }
        }
        
        public static string DeleteSelectedObjects {
            get {
                return ResourceManager.GetString("DeleteSelectedObjects", resourceCulture);
            }
        }
        
        public static string DeleteString {
            get {
                return ResourceManager.GetString("DeleteString", resourceCulture);
            }
        }
        
        public static string DeleteViewpointConfirmationFormatString {
            get {
                return ResourceManager.GetString("DeleteViewpointConfirmationFormatString", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string DeselectAll {
            get {
                return ResourceManager.GetString("DeselectAll", resourceCulture);
            }
        }
        
        public static string DetectionStateBuildingSolids {
            get {
                return ResourceManager.GetString("DetectionStateBuildingSolids", resourceCulture);
            }
        }
        
        public static string DetectionStateBuildingTree {
            get {
                return ResourceManager.GetString("DetectionStateBuildingTree", resourceCulture);
            }
        }
        
        public static string DetectionStateCompleted {
            get {
                return ResourceManager.GetString("DetectionStateCompleted", resourceCulture);
            }
        }
        
        public static string DetectionStateError {
            get {
                return ResourceManager.GetString("DetectionStateError", resourceCulture);
            }
        }
        
        public static string DetectionStateReadingData {
            get {
                return ResourceManager.GetString("DetectionStateReadingData", resourceCulture);
            }
        }
        
        public static string DetectionStateRunning {
            get {
                return ResourceManager.GetString("DetectionStateRunning", resourceCulture);
            }
        }
        
        public static string DetectionStateSavingResults {
            get {
                return ResourceManager.GetString("DetectionStateSavingResults", resourceCulture);
            }
        }
        
        public static string DetectionStateStopped {
            get {
                return ResourceManager.GetString("DetectionStateStopped", resourceCulture);
            }
        }
        
        public static string DimModelPartCaption {
            get {
                return ResourceManager.GetString("DimModelPartCaption", resourceCulture);
            }
        }
        
        public static string DisableObjectsTitle {
            get {
                return ResourceManager.GetString("DisableObjectsTitle", resourceCulture);
            }
        }
        
        public static string DisableStyle {
            get {
                return ResourceManager.GetString("DisableStyle", resourceCulture);
            }
        }
        
        public static string DisableStyleTitle {
            get {
                return ResourceManager.GetString("DisableStyleTitle", resourceCulture);
            }
        }
        
        public static string DisableTestMode {
            get {
                return ResourceManager.GetString("DisableTestMode", resourceCulture);
            }
        }
        
        public static string DiscardChanges {
            get {
                return ResourceManager.GetString("DiscardChanges", resourceCulture);
            }
        }
        
        public static string DisplayMode {
            get {
                return ResourceManager.GetString("DisplayMode", resourceCulture);
            }
        }
        
        public static string DisplayModeEdgesOnly {
            get {
                return ResourceManager.GetString("DisplayModeEdgesOnly", resourceCulture);
            }
        }
        
        public static string DisplayModeFacesAndEdges {
            get {
                return ResourceManager.GetString("DisplayModeFacesAndEdges", resourceCulture);
            }
        }
        
        public static string DisplayModeFacesOnly {
            get {
                return ResourceManager.GetString("DisplayModeFacesOnly", resourceCulture);
            }
        }
        
        public static string DisplayOptionsTabHeader {
            get {
                return ResourceManager.GetString("DisplayOptionsTabHeader", resourceCulture);
            }
        }
        
        public static string DocumentTitle {
            get {
                return ResourceManager.GetString("DocumentTitle", resourceCulture);
            }
        }
        
        public static string DoubleStringExpected {
            get {
                return ResourceManager.GetString("DoubleStringExpected", resourceCulture);
            }
        }
        
        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }
        
        public static string Edges {
            get {
                return ResourceManager.GetString("Edges", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string EditJournal {
            get {
                return ResourceManager.GetString("EditJournal", resourceCulture);
            }
        }
        
        public static string EditPersonalFiltersCommandCaption {
            get {
                return ResourceManager.GetString("EditPersonalFiltersCommandCaption", resourceCulture);
            }
        }
        
        public static string EditRemark {
            get {
                return ResourceManager.GetString("EditRemark", resourceCulture);
            }
        }
        
        public static string EditStyle {
            get {
                return ResourceManager.GetString("EditStyle", resourceCulture);
            }
        }
        
        public static string EditStyleTitle {
            get {
                return ResourceManager.GetString("EditStyleTitle", resourceCulture);
            }
        }
        
        public static string ElementInformationCategoryFormatString {
            get {
                return ResourceManager.GetString("ElementInformationCategoryFormatString", resourceCulture);
            }
        }
        
        public static string ElementSettingsPlaceholderText {
            get {
                return ResourceManager.GetString("ElementSettingsPlaceholderText", resourceCulture);
            }
        }
        
        public static string EmptySearchPropertyNameMassage {
            get {
                return ResourceManager.GetString("EmptySearchPropertyNameMassage", resourceCulture);
            }
        }
        
        public static string EmptyValueErrorMessage {
            get {
                return ResourceManager.GetString("EmptyValueErrorMessage", resourceCulture);
            }
        }
        
        public static string EnableObjectsTitle {
            get {
                return ResourceManager.GetString("EnableObjectsTitle", resourceCulture);
            }
        }
        
        public static string EnableTestMode {
            get {
                return ResourceManager.GetString("EnableTestMode", resourceCulture);
            }
        }
        
        public static string EndSearchPhraseTokenHint {
            get {
                return ResourceManager.GetString("EndSearchPhraseTokenHint", resourceCulture);
            }
        }
        
        public static string engthMeasurementUnitMillimeter {
            get {
                return ResourceManager.GetString("engthMeasurementUnitMillimeter", resourceCulture);
            }
        }
        
        public static string ErrorLoadingPanoramaImagesFormat {
            get {
                return ResourceManager.GetString("ErrorLoadingPanoramaImagesFormat", resourceCulture);
            }
        }
        
        public static string ErrorsMarkToolTip {
            get {
                return ResourceManager.GetString("ErrorsMarkToolTip", resourceCulture);
            }
        }
        
        public static string ExitPanoramaMode {
            get {
                return ResourceManager.GetString("ExitPanoramaMode", resourceCulture);
            }
        }
        
        public static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        
        public static string ExportSearchSet {
            get {
                return ResourceManager.GetString("ExportSearchSet", resourceCulture);
            }
        }
        
        public static string EyeDomeLighting {
            get {
                return ResourceManager.GetString("EyeDomeLighting", resourceCulture);
            }
        }
        
        public static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        public static string FileHeader {
            get {
                return ResourceManager.GetString("FileHeader", resourceCulture);
            }
        }
        
        public static string FileInformationCategoryFormatString {
            get {
                return ResourceManager.GetString("FileInformationCategoryFormatString", resourceCulture);
            }
        }
        
        public static string FilterEditHint {
            get {
                return ResourceManager.GetString("FilterEditHint", resourceCulture);
            }
        }
        
        public static string FilterName {
            get {
                return ResourceManager.GetString("FilterName", resourceCulture);
            }
        }
        
        public static string FilterSearchRequest {
            get {
                return ResourceManager.GetString("FilterSearchRequest", resourceCulture);
            }
        }
        
        public static string FolderHeader {
            get {
                return ResourceManager.GetString("FolderHeader", resourceCulture);
            }
        }
        
        public static string Fps {
            get {
                return ResourceManager.GetString("Fps", resourceCulture);
            }
        }
        
        public static string FullRebuild {
            get {
                return ResourceManager.GetString("FullRebuild", resourceCulture);
            }
        }
        
        public static string GeometryInformationCategoryFormatString {
            get {
                return ResourceManager.GetString("GeometryInformationCategoryFormatString", resourceCulture);
            }
        }
        
        public static string GoToModelViewpoint {
            get {
                return ResourceManager.GetString("GoToModelViewpoint", resourceCulture);
            }
        }
        
        public static string Handler {
            get {
                return ResourceManager.GetString("Handler", resourceCulture);
            }
        }
        
        public static string HasCyclicalReferencesErrorMessage {
            get {
                return ResourceManager.GetString("HasCyclicalReferencesErrorMessage", resourceCulture);
            }
        }
        
        public static string HasErrorsMarkToolTip {
            get {
                return ResourceManager.GetString("HasErrorsMarkToolTip", resourceCulture);
            }
        }
        
        public static string HiddenEdgesWithMouseNavigation {
            get {
                return ResourceManager.GetString("HiddenEdgesWithMouseNavigation", resourceCulture);
            }
        }
        
        public static string HiddenSmallObjects {
            get {
                return ResourceManager.GetString("HiddenSmallObjects", resourceCulture);
            }
        }
        
        public static string HiddenSmallObjectsWithMouseNavigation {
            get {
                return ResourceManager.GetString("HiddenSmallObjectsWithMouseNavigation", resourceCulture);
            }
        }
        
        public static string HideConflictsCaption {
            get {
                return ResourceManager.GetString("HideConflictsCaption", resourceCulture);
            }
        }
        
        public static string HidePanoramaImage {
            get {
                return ResourceManager.GetString("HidePanoramaImage", resourceCulture);
            }
        }
        
        public static string HidePointCloud {
            get {
                return ResourceManager.GetString("HidePointCloud", resourceCulture);
            }
        }
        
        public static string HideSelectedNodes {
            get {
                return ResourceManager.GetString("HideSelectedNodes", resourceCulture);
            }
        }
        
        public static string HideVersionsHint {
            get {
                return ResourceManager.GetString("HideVersionsHint", resourceCulture);
            }
        }
        
        public static string IdsValidationHeader {
            get {
                return ResourceManager.GetString("IdsValidationHeader", resourceCulture);
            }
        }
        
        public static string IdsValidationText {
            get {
                return ResourceManager.GetString("IdsValidationText", resourceCulture);
            }
        }
        
        public static string IdsVersionNotFound {
            get {
                return ResourceManager.GetString("IdsVersionNotFound", resourceCulture);
            }
        }
        
        public static string IfcClasses {
            get {
                return ResourceManager.GetString("IfcClasses", resourceCulture);
            }
        }
        
        public static string IfcNumberThreads {
            get {
                return ResourceManager.GetString("IfcNumberThreads", resourceCulture);
            }
        }
        
        public static string IgnoreEmptyProperties {
            get {
                return ResourceManager.GetString("IgnoreEmptyProperties", resourceCulture);
            }
        }
        
        public static string ImagesLoading {
            get {
                return ResourceManager.GetString("ImagesLoading", resourceCulture);
            }
        }
        
        public static string ImportIdsTitle {
            get {
                return ResourceManager.GetString("ImportIdsTitle", resourceCulture);
            }
        }
        
        public static string ImportSearchSet {
            get {
                return ResourceManager.GetString("ImportSearchSet", resourceCulture);
            }
        }
        
        public static string InactiveStyle {
            get {
                return ResourceManager.GetString("InactiveStyle", resourceCulture);
            }
        }
        
        public static string IncludeDescendantsTitle {
            get {
                return ResourceManager.GetString("IncludeDescendantsTitle", resourceCulture);
            }
        }
        
        public static string InformationModelCheckerTitle {
            get {
                return ResourceManager.GetString("InformationModelCheckerTitle", resourceCulture);
            }
        }
        
        public static string InformationModelOpenning {
            get {
                return ResourceManager.GetString("InformationModelOpenning", resourceCulture);
            }
        }
        
        public static string InitiateFileProcessing {
            get {
                return ResourceManager.GetString("InitiateFileProcessing", resourceCulture);
            }
        }
        
        public static string InvalidIfcCalssesFormat {
            get {
                return ResourceManager.GetString("InvalidIfcCalssesFormat", resourceCulture);
            }
        }
        
        public static string InvalidNumberFormatString {
            get {
                return ResourceManager.GetString("InvalidNumberFormatString", resourceCulture);
            }
        }
        
        public static string InvalidToleranceFormat {
            get {
                return ResourceManager.GetString("InvalidToleranceFormat", resourceCulture);
            }
        }
        
        public static string InvertSelectedClipPlane {
            get {
                return ResourceManager.GetString("InvertSelectedClipPlane", resourceCulture);
            }
        }
        
        public static string IsolateSelectedNodes {
            get {
                return ResourceManager.GetString("IsolateSelectedNodes", resourceCulture);
            }
        }
        
        public static string IsSetAlias {
            get {
                return ResourceManager.GetString("IsSetAlias", resourceCulture);
            }
        }
        
        public static string IsSetHint {
            get {
                return ResourceManager.GetString("IsSetHint", resourceCulture);
            }
        }
        
        public static string IssueDescriptionFormatString {
            get {
                return ResourceManager.GetString("IssueDescriptionFormatString", resourceCulture);
            }
        }
        
        public static string IssueNodesIsolationModeCaption {
            get {
                return ResourceManager.GetString("IssueNodesIsolationModeCaption", resourceCulture);
            }
        }
        
        public static string IssueNodesIsolationModeDim {
            get {
                return ResourceManager.GetString("IssueNodesIsolationModeDim", resourceCulture);
            }
        }
        
        public static string IssueNodesIsolationModeHide {
            get {
                return ResourceManager.GetString("IssueNodesIsolationModeHide", resourceCulture);
            }
        }
        
        public static string IssueStateTokenAlias {
            get {
                return ResourceManager.GetString("IssueStateTokenAlias", resourceCulture);
            }
        }
        
        public static string IssueStateTokenHint {
            get {
                return ResourceManager.GetString("IssueStateTokenHint", resourceCulture);
            }
        }
        
        public static string LabelLineLength {
            get {
                return ResourceManager.GetString("LabelLineLength", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitCentimeter {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitCentimeter", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitFoot {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitFoot", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitInch {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitInch", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitKilometer {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitKilometer", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitMeter {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitMeter", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitMile {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitMile", resourceCulture);
            }
        }
        
        public static string LengthMeasurementUnitMillimeter {
            get {
                return ResourceManager.GetString("LengthMeasurementUnitMillimeter", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitCentimeter {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitCentimeter", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitFoot {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitFoot", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitInch {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitInch", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitKilometer {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitKilometer", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitMeter {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitMeter", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitMile {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitMile", resourceCulture);
            }
        }
        
        public static string LengthShortMeasurementUnitMillimeter {
            get {
                return ResourceManager.GetString("LengthShortMeasurementUnitMillimeter", resourceCulture);
            }
        }
        
        public static string Light {
            get {
                return ResourceManager.GetString("Light", resourceCulture);
            }
        }
        
        public static string LoadBeforeChangesHeader {
            get {
                return ResourceManager.GetString("LoadBeforeChangesHeader", resourceCulture);
            }
        }
        
        public static string LoadingPlaceholderText {
            get {
                return ResourceManager.GetString("LoadingPlaceholderText", resourceCulture);
            }
        }
        
        public static string LoadModelPart {
            get {
                return ResourceManager.GetString("LoadModelPart", resourceCulture);
            }
        }
        
        public static string ManualProcessing {
            get {
                return ResourceManager.GetString("ManualProcessing", resourceCulture);
            }
        }
        
        public static string MaterialDescription {
            get {
                return ResourceManager.GetString("MaterialDescription", resourceCulture);
            }
        }
        
        public static string MaterialsTitle {
            get {
                return ResourceManager.GetString("MaterialsTitle", resourceCulture);
            }
        }
        
        public static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        public static string MeAlias {
            get {
                return ResourceManager.GetString("MeAlias", resourceCulture);
            }
        }
        
        public static string MeasurementToolAreaCaption {
            get {
                return ResourceManager.GetString("MeasurementToolAreaCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolCopyCaption {
            get {
                return ResourceManager.GetString("MeasurementToolCopyCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolEdgesCommandCaption {
            get {
                return ResourceManager.GetString("MeasurementToolEdgesCommandCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolPointAndPlaneCommandCaption {
            get {
                return ResourceManager.GetString("MeasurementToolPointAndPlaneCommandCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolPointCoordinatesCaption {
            get {
                return ResourceManager.GetString("MeasurementToolPointCoordinatesCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolsMenuCaption {
            get {
                return ResourceManager.GetString("MeasurementToolsMenuCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolsSettingsMenuHeader {
            get {
                return ResourceManager.GetString("MeasurementToolsSettingsMenuHeader", resourceCulture);
            }
        }
        
        public static string MeasurementToolsSettingsTabHeader {
            get {
                return ResourceManager.GetString("MeasurementToolsSettingsTabHeader", resourceCulture);
            }
        }
        
        public static string MeasurementToolTriangleCommandCaption {
            get {
                return ResourceManager.GetString("MeasurementToolTriangleCommandCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolTwoPointsCommandCaption {
            get {
                return ResourceManager.GetString("MeasurementToolTwoPointsCommandCaption", resourceCulture);
            }
        }
        
        public static string MeasurementToolVolumeCommandCaption {
            get {
                return ResourceManager.GetString("MeasurementToolVolumeCommandCaption", resourceCulture);
            }
        }
        
        public static string MeasurementUnitsTitle {
            get {
                return ResourceManager.GetString("MeasurementUnitsTitle", resourceCulture);
            }
        }
        
        public static string MenuSharingSettings {
            get {
                return ResourceManager.GetString("MenuSharingSettings", resourceCulture);
            }
        }
        
        public static string MeshProcessorSettings {
            get {
                return ResourceManager.GetString("MeshProcessorSettings", resourceCulture);
            }
        }
        
        public static string MillionPoints {
            get {
                return ResourceManager.GetString("MillionPoints", resourceCulture);
            }
        }
        
        public static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        public static string MM {
            get {
                return ResourceManager.GetString("MM", resourceCulture);
            }
        }
        
        public static string ModelCheckerResultMaxItemsInfo {
            get {
                return ResourceManager.GetString("ModelCheckerResultMaxItemsInfo", resourceCulture);
            }
        }
        
        public static string ModelCheckerTotallFailedTitile {
            get {
                return ResourceManager.GetString("ModelCheckerTotallFailedTitile", resourceCulture);
            }
        }
        
        public static string ModelCheckerTotallTitle {
            get {
                return ResourceManager.GetString("ModelCheckerTotallTitle", resourceCulture);
            }
        }
        
        public static string ModelMetadataUpdating {
            get {
                return ResourceManager.GetString("ModelMetadataUpdating", resourceCulture);
            }
        }
        
        public static string ModelMetadataUpdatingIsUnsuccessful {
            get {
                return ResourceManager.GetString("ModelMetadataUpdatingIsUnsuccessful", resourceCulture);
            }
        }
        
        public static string ModelNotSupportBounds {
            get {
                return ResourceManager.GetString("ModelNotSupportBounds", resourceCulture);
            }
        }
        
        public static string ModelPartFolderIsUnloaded {
            get {
                return ResourceManager.GetString("ModelPartFolderIsUnloaded", resourceCulture);
            }
        }
        
        public static string ModelPartIsUnloaded {
            get {
                return ResourceManager.GetString("ModelPartIsUnloaded", resourceCulture);
            }
        }
        
        public static string ModelPartPartiallyUnloaded {
            get {
                return ResourceManager.GetString("ModelPartPartiallyUnloaded", resourceCulture);
            }
        }
        
        public static string ModifiedCaption {
            get {
                return ResourceManager.GetString("ModifiedCaption", resourceCulture);
            }
        }
        
        public static string MoreHeader {
            get {
                return ResourceManager.GetString("MoreHeader", resourceCulture);
            }
        }
        
        public static string Move {
            get {
                return ResourceManager.GetString("Move", resourceCulture);
            }
        }
        
        public static string MoveModelPartByGizmo {
            get {
                return ResourceManager.GetString("MoveModelPartByGizmo", resourceCulture);
            }
        }
        
        public static string MoveModelPartsToolsMenuCaption {
            get {
                return ResourceManager.GetString("MoveModelPartsToolsMenuCaption", resourceCulture);
            }
        }
        
        public static string MustNotHint {
            get {
                return ResourceManager.GetString("MustNotHint", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NavigateCommandCaption {
            get {
                return ResourceManager.GetString("NavigateCommandCaption", resourceCulture);
            }
        }
        
        public static string NavigateToSearchSet {
            get {
                return ResourceManager.GetString("NavigateToSearchSet", resourceCulture);
            }
        }
        
        public static string NewAnalyticSchemaFolderTitle {
            get {
                return ResourceManager.GetString("NewAnalyticSchemaFolderTitle", resourceCulture);
            }
        }
        
        public static string NewAnalyticSchemaTitle {
            get {
                return ResourceManager.GetString("NewAnalyticSchemaTitle", resourceCulture);
            }
        }
        
        public static string NewBimModelCheck {
            get {
                return ResourceManager.GetString("NewBimModelCheck", resourceCulture);
            }
        }
        
        public static string NewBimModelCheckFolder {
            get {
                return ResourceManager.GetString("NewBimModelCheckFolder", resourceCulture);
            }
        }
        
        public static string NewSearchFolderDefaultName {
            get {
                return ResourceManager.GetString("NewSearchFolderDefaultName", resourceCulture);
            }
        }
        
        public static string NewSearchSetDefaultName {
            get {
                return ResourceManager.GetString("NewSearchSetDefaultName", resourceCulture);
            }
        }
        
        public static string NewStylesTitle {
            get {
                return ResourceManager.GetString("NewStylesTitle", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NoAttrsToDisplay {
            get {
                return ResourceManager.GetString("NoAttrsToDisplay", resourceCulture);
            }
        }
        
        public static string NoCommandsAvailable {
            get {
                return ResourceManager.GetString("NoCommandsAvailable", resourceCulture);
            }
        }
        
        public static string NoDataFoundToRunTest {
            get {
                return ResourceManager.GetString("NoDataFoundToRunTest", resourceCulture);
            }
        }
        
        public static string NoMoreThan {
            get {
                return ResourceManager.GetString("NoMoreThan", resourceCulture);
            }
        }
        
        public static string NoObjectsToDisplay {
            get {
                return ResourceManager.GetString("NoObjectsToDisplay", resourceCulture);
            }
        }
        
        public static string NoString {
            get {
                return ResourceManager.GetString("NoString", resourceCulture);
            }
        }
        
        public static string NotDeleteString {
            get {
                return ResourceManager.GetString("NotDeleteString", resourceCulture);
            }
        }
        
        public static string NotItemsToDisplay {
            get {
                return ResourceManager.GetString("NotItemsToDisplay", resourceCulture);
            }
        }
        
        public static string NotValidDateValueErrorMessage {
            get {
                return ResourceManager.GetString("NotValidDateValueErrorMessage", resourceCulture);
            }
        }
        
        public static string NotValidDoubleValueErrorMessage {
            get {
                return ResourceManager.GetString("NotValidDoubleValueErrorMessage", resourceCulture);
            }
        }
        
        public static string NotValidGuidValueErrorMessage {
            get {
                return ResourceManager.GetString("NotValidGuidValueErrorMessage", resourceCulture);
            }
        }
        
        public static string NotValidLongValueErrorMessage {
            get {
                return ResourceManager.GetString("NotValidLongValueErrorMessage", resourceCulture);
            }
        }
        
        public static string NoVirtualOriginSources {
            get {
                return ResourceManager.GetString("NoVirtualOriginSources", resourceCulture);
            }
        }
        
        public static string NumberAttributeGreaterHint {
            get {
                return ResourceManager.GetString("NumberAttributeGreaterHint", resourceCulture);
            }
        }
        
        public static string NumberAttributeLessHint {
            get {
                return ResourceManager.GetString("NumberAttributeLessHint", resourceCulture);
            }
        }
        
        public static string NumberAttributeTokenRangeHint {
            get {
                return ResourceManager.GetString("NumberAttributeTokenRangeHint", resourceCulture);
            }
        }
        
        public static string NumberWithSeparatorFormatString {
            get {
                return ResourceManager.GetString("NumberWithSeparatorFormatString", resourceCulture);
            }
        }
        
        public static string ObjectAttachmentsDialogCaption {
            get {
                return ResourceManager.GetString("ObjectAttachmentsDialogCaption", resourceCulture);
            }
        }
        
        public static string ObjectNotSelectedBalloonText {
            get {
                return ResourceManager.GetString("ObjectNotSelectedBalloonText", resourceCulture);
            }
        }
        
        public static string ObjectNotSelectedBalloonTitle {
            get {
                return ResourceManager.GetString("ObjectNotSelectedBalloonTitle", resourceCulture);
            }
        }
        
        public static string ObjectsDeleteConfirmationFormat {
            get {
                return ResourceManager.GetString("ObjectsDeleteConfirmationFormat", resourceCulture);
            }
        }
        
        public static string ObjectVisibilityCheckBoxTooltip {
            get {
                return ResourceManager.GetString("ObjectVisibilityCheckBoxTooltip", resourceCulture);
            }
        }
        
        public static string OkString {
            get {
                return ResourceManager.GetString("OkString", resourceCulture);
            }
        }
        
        public static string OldCaption {
            get {
                return ResourceManager.GetString("OldCaption", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenDocumentXPSDocuments {
            get {
                return ResourceManager.GetString("OpenDocumentXPSDocuments", resourceCulture);
            }
        }
        
        public static string OpenModelHyperlink {
            get {
                return ResourceManager.GetString("OpenModelHyperlink", resourceCulture);
            }
        }
        
        public static string OpenModelHyperlinkToolTip {
            get {
                return ResourceManager.GetString("OpenModelHyperlinkToolTip", resourceCulture);
            }
        }
        
        public static string OpenModelPartFolderHyperlink {
            get {
                return ResourceManager.GetString("OpenModelPartFolderHyperlink", resourceCulture);
            }
        }
        
        public static string OpenModelPartFolderHyperlinkTooltip {
            get {
                return ResourceManager.GetString("OpenModelPartFolderHyperlinkTooltip", resourceCulture);
            }
        }
        
        public static string OpenModelPartHyperlink {
            get {
                return ResourceManager.GetString("OpenModelPartHyperlink", resourceCulture);
            }
        }
        
        public static string OpenProject {
            get {
                return ResourceManager.GetString("OpenProject", resourceCulture);
            }
        }
        
        public static string OpenProjectDots {
            get {
                return ResourceManager.GetString("OpenProjectDots", resourceCulture);
            }
        }
        
        public static string OpenSourceFileLocationCommand {
            get {
                return ResourceManager.GetString("OpenSourceFileLocationCommand", resourceCulture);
            }
        }
        
        public static string OpenVersionSourceFileLocationCommand {
            get {
                return ResourceManager.GetString("OpenVersionSourceFileLocationCommand", resourceCulture);
            }
        }
        
        public static string OpenWith {
            get {
                return ResourceManager.GetString("OpenWith", resourceCulture);
            }
        }
        
        public static string Operation {
            get {
                return ResourceManager.GetString("Operation", resourceCulture);
            }
        }
        
        public static string OptimizationSettings {
            get {
                return ResourceManager.GetString("OptimizationSettings", resourceCulture);
            }
        }
        
        public static string OriginPropertySetName {
            get {
                return ResourceManager.GetString("OriginPropertySetName", resourceCulture);
            }
        }
        
        public static string OrthogonalView {
            get {
                return ResourceManager.GetString("OrthogonalView", resourceCulture);
            }
        }
        
        public static string OthersNodeName {
            get {
                return ResourceManager.GetString("OthersNodeName", resourceCulture);
            }
        }
        
        public static string OutdatedJournalHint {
            get {
                return ResourceManager.GetString("OutdatedJournalHint", resourceCulture);
            }
        }
        
        public static string OverridenParsingSettingsInfoMessage {
            get {
                return ResourceManager.GetString("OverridenParsingSettingsInfoMessage", resourceCulture);
            }
        }
        
        public static string OverridenParsingSettingsInfoMessageClearCommandCaption {
            get {
                return ResourceManager.GetString("OverridenParsingSettingsInfoMessageClearCommandCaption", resourceCulture);
            }
        }
        
        public static string OverridenParsingSettingsInfoMessageClearCommandPrefix {
            get {
                return ResourceManager.GetString("OverridenParsingSettingsInfoMessageClearCommandPrefix", resourceCulture);
            }
        }
        
        public static string PartOfTheConsolidatedModelCannotBeActualized {
            get {
                return ResourceManager.GetString("PartOfTheConsolidatedModelCannotBeActualized", resourceCulture);
            }
        }
        
        public static string PasteCommandCaption {
            get {
                return ResourceManager.GetString("PasteCommandCaption", resourceCulture);
            }
        }
        
        public static string PasteSearchItem {
            get {
                return ResourceManager.GetString("PasteSearchItem", resourceCulture);
            }
        }
        
        public static string PatternDescription {
            get {
                return ResourceManager.GetString("PatternDescription", resourceCulture);
            }
        }
        
        public static string PersonNameNoData {
            get {
                return ResourceManager.GetString("PersonNameNoData", resourceCulture);
            }
        }
        
        public static string PersonPositionNoData {
            get {
                return ResourceManager.GetString("PersonPositionNoData", resourceCulture);
            }
        }
        
        public static string PerspectiveView {
            get {
                return ResourceManager.GetString("PerspectiveView", resourceCulture);
            }
        }
        
        public static string Pixels {
            get {
                return ResourceManager.GetString("Pixels", resourceCulture);
            }
        }
        
        public static string PointCloudAltitudeRange {
            get {
                return ResourceManager.GetString("PointCloudAltitudeRange", resourceCulture);
            }
        }
        
        public static string PointCloudChoosePalette {
            get {
                return ResourceManager.GetString("PointCloudChoosePalette", resourceCulture);
            }
        }
        
        public static string PointCloudColorSourcesCaption {
            get {
                return ResourceManager.GetString("PointCloudColorSourcesCaption", resourceCulture);
            }
        }
        
        public static string PointCloudIntensityRange {
            get {
                return ResourceManager.GetString("PointCloudIntensityRange", resourceCulture);
            }
        }
        
        public static string PointCloudPaletteBlueRed {
            get {
                return ResourceManager.GetString("PointCloudPaletteBlueRed", resourceCulture);
            }
        }
        
        public static string PointCloudPaletteGrayscale {
            get {
                return ResourceManager.GetString("PointCloudPaletteGrayscale", resourceCulture);
            }
        }
        
        public static string PointCloudRangeMaximumToolTip {
            get {
                return ResourceManager.GetString("PointCloudRangeMaximumToolTip", resourceCulture);
            }
        }
        
        public static string PointCloudRangeMinimumToolTip {
            get {
                return ResourceManager.GetString("PointCloudRangeMinimumToolTip", resourceCulture);
            }
        }
        
        public static string PointCloudSourceAltitudeGradient {
            get {
                return ResourceManager.GetString("PointCloudSourceAltitudeGradient", resourceCulture);
            }
        }
        
        public static string PointCloudSourceCustomColor {
            get {
                return ResourceManager.GetString("PointCloudSourceCustomColor", resourceCulture);
            }
        }
        
        public static string PointCloudSourceDefaultColor {
            get {
                return ResourceManager.GetString("PointCloudSourceDefaultColor", resourceCulture);
            }
        }
        
        public static string PointCloudSourceIntensityGradient {
            get {
                return ResourceManager.GetString("PointCloudSourceIntensityGradient", resourceCulture);
            }
        }
        
        public static string PointCloudSourceIntensityGrayscale {
            get {
                return ResourceManager.GetString("PointCloudSourceIntensityGrayscale", resourceCulture);
            }
        }
        
        public static string PrecisionTitle {
            get {
                return ResourceManager.GetString("PrecisionTitle", resourceCulture);
            }
        }
        
        public static string PreventCreateSolidForTessellationCaption {
            get {
                return ResourceManager.GetString("PreventCreateSolidForTessellationCaption", resourceCulture);
            }
        }
        
        public static string PreviewSearchSetTitle {
            get {
                return ResourceManager.GetString("PreviewSearchSetTitle", resourceCulture);
            }
        }
        
        public static string PreviousVersionsHeader {
            get {
                return ResourceManager.GetString("PreviousVersionsHeader", resourceCulture);
            }
        }
        
        public static string ProcessAutomatically {
            get {
                return ResourceManager.GetString("ProcessAutomatically", resourceCulture);
            }
        }
        
        public static string ProcessingTasks {
            get {
                return ResourceManager.GetString("ProcessingTasks", resourceCulture);
            }
        }
        
        public static string ProfileDiameter {
            get {
                return ResourceManager.GetString("ProfileDiameter", resourceCulture);
            }
        }
        
        public static string ProfileSimplification {
            get {
                return ResourceManager.GetString("ProfileSimplification", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string PropertiesTitle {
            get {
                return ResourceManager.GetString("PropertiesTitle", resourceCulture);
            }
        }
        
        public static string Property {
            get {
                return ResourceManager.GetString("Property", resourceCulture);
            }
        }
        
        public static string PropertyDescription {
            get {
                return ResourceManager.GetString("PropertyDescription", resourceCulture);
            }
        }
        
        public static string PropertyFullDescription {
            get {
                return ResourceManager.GetString("PropertyFullDescription", resourceCulture);
            }
        }
        
        public static string PropertyHaveTypeDescription {
            get {
                return ResourceManager.GetString("PropertyHaveTypeDescription", resourceCulture);
            }
        }
        
        public static string ProperTypeDescription {
            get {
                return ResourceManager.GetString("ProperTypeDescription", resourceCulture);
            }
        }
        
        public static string RealView {
            get {
                return ResourceManager.GetString("RealView", resourceCulture);
            }
        }
        
        public static string RealViewChangeRootFolder {
            get {
                return ResourceManager.GetString("RealViewChangeRootFolder", resourceCulture);
            }
        }
        
        public static string RealViewGeoDataSources {
            get {
                return ResourceManager.GetString("RealViewGeoDataSources", resourceCulture);
            }
        }
        
        public static string RealViewInvalidMetadataTooltip {
            get {
                return ResourceManager.GetString("RealViewInvalidMetadataTooltip", resourceCulture);
            }
        }
        
        public static string RealViewLinkRootFolder {
            get {
                return ResourceManager.GetString("RealViewLinkRootFolder", resourceCulture);
            }
        }
        
        public static string RealViewNoGeoDataSources {
            get {
                return ResourceManager.GetString("RealViewNoGeoDataSources", resourceCulture);
            }
        }
        
        public static string RealViewSelectStorageFolder {
            get {
                return ResourceManager.GetString("RealViewSelectStorageFolder", resourceCulture);
            }
        }
        
        public static string RealViewShowItemOnStorage {
            get {
                return ResourceManager.GetString("RealViewShowItemOnStorage", resourceCulture);
            }
        }
        
        public static string RealViewShowOnScene {
            get {
                return ResourceManager.GetString("RealViewShowOnScene", resourceCulture);
            }
        }
        
        public static string RealViewStorageFolderSelectionDialogErrorMessage {
            get {
                return ResourceManager.GetString("RealViewStorageFolderSelectionDialogErrorMessage", resourceCulture);
            }
        }
        
        public static string RealViewStorageFolderSelectionDialogErrorTitle {
            get {
                return ResourceManager.GetString("RealViewStorageFolderSelectionDialogErrorTitle", resourceCulture);
            }
        }
        
        public static string RealViewUnlinkRootFolder {
            get {
                return ResourceManager.GetString("RealViewUnlinkRootFolder", resourceCulture);
            }
        }
        
        public static string RealViewUsePhotoFieldOfView {
            get {
                return ResourceManager.GetString("RealViewUsePhotoFieldOfView", resourceCulture);
            }
        }
        
        public static string RealViewValidMetadataTooltipStringFormat {
            get {
                return ResourceManager.GetString("RealViewValidMetadataTooltipStringFormat", resourceCulture);
            }
        }
        
        public static string RebuildModelPartStateError {
            get {
                return ResourceManager.GetString("RebuildModelPartStateError", resourceCulture);
            }
        }
        
        public static string RebuildModelPartStateRunning {
            get {
                return ResourceManager.GetString("RebuildModelPartStateRunning", resourceCulture);
            }
        }
        
        public static string RebuildModelPartStateStarted {
            get {
                return ResourceManager.GetString("RebuildModelPartStateStarted", resourceCulture);
            }
        }
        
        public static string ReferencedSearchSetIsInvalidErrorMessage {
            get {
                return ResourceManager.GetString("ReferencedSearchSetIsInvalidErrorMessage", resourceCulture);
            }
        }
        
        public static string RelationsTitle {
            get {
                return ResourceManager.GetString("RelationsTitle", resourceCulture);
            }
        }
        
        public static string RelativeTolerance {
            get {
                return ResourceManager.GetString("RelativeTolerance", resourceCulture);
            }
        }
        
        public static string RemarkFiltersSettingsFeatureTitle {
            get {
                return ResourceManager.GetString("RemarkFiltersSettingsFeatureTitle", resourceCulture);
            }
        }
        
        public static string RemarksHeader {
            get {
                return ResourceManager.GetString("RemarksHeader", resourceCulture);
            }
        }
        
        public static string RemoveFromListHeader {
            get {
                return ResourceManager.GetString("RemoveFromListHeader", resourceCulture);
            }
        }
        
        public static string RemovePolygonalGeometryDuplicates {
            get {
                return ResourceManager.GetString("RemovePolygonalGeometryDuplicates", resourceCulture);
            }
        }
        
        public static string RemoveSearchSetsTitle {
            get {
                return ResourceManager.GetString("RemoveSearchSetsTitle", resourceCulture);
            }
        }
        
        public static string RequestFailedFormatString {
            get {
                return ResourceManager.GetString("RequestFailedFormatString", resourceCulture);
            }
        }
        
        public static string ResetHiddenNodes {
            get {
                return ResourceManager.GetString("ResetHiddenNodes", resourceCulture);
            }
        }
        
        public static string ResetSettings {
            get {
                return ResourceManager.GetString("ResetSettings", resourceCulture);
            }
        }
        
        public static string Responsible {
            get {
                return ResourceManager.GetString("Responsible", resourceCulture);
            }
        }
        
        public static string RevertChangesToDefault {
            get {
                return ResourceManager.GetString("RevertChangesToDefault", resourceCulture);
            }
        }
        
        public static string RewriteSearchRequest {
            get {
                return ResourceManager.GetString("RewriteSearchRequest", resourceCulture);
            }
        }
        
        public static string RootSearchSetIsInvalid {
            get {
                return ResourceManager.GetString("RootSearchSetIsInvalid", resourceCulture);
            }
        }
        
        public static string RotateModelPart {
            get {
                return ResourceManager.GetString("RotateModelPart", resourceCulture);
            }
        }
        
        public static string RotationPropertySetName {
            get {
                return ResourceManager.GetString("RotationPropertySetName", resourceCulture);
            }
        }
        
        public static string RunSearchSet {
            get {
                return ResourceManager.GetString("RunSearchSet", resourceCulture);
            }
        }
        
        public static string RunValidation {
            get {
                return ResourceManager.GetString("RunValidation", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveChanges {
            get {
                return ResourceManager.GetString("SaveChanges", resourceCulture);
            }
        }
        
        public static string SaveMeshes {
            get {
                return ResourceManager.GetString("SaveMeshes", resourceCulture);
            }
        }
        
        public static string SaveTitle {
            get {
                return ResourceManager.GetString("SaveTitle", resourceCulture);
            }
        }
        
        public static string ScalingPropertySetName {
            get {
                return ResourceManager.GetString("ScalingPropertySetName", resourceCulture);
            }
        }
        
        public static string SceneLoadingHeader {
            get {
                return ResourceManager.GetString("SceneLoadingHeader", resourceCulture);
            }
        }
        
        public static string Screenshot {
            get {
                return ResourceManager.GetString("Screenshot", resourceCulture);
            }
        }
        
        public static string SearchArgumentTokenGeneralErrorFormatString {
            get {
                return ResourceManager.GetString("SearchArgumentTokenGeneralErrorFormatString", resourceCulture);
            }
        }
        
        public static string SearchExpressionExpectedSymbols {
            get {
                return ResourceManager.GetString("SearchExpressionExpectedSymbols", resourceCulture);
            }
        }
        
        public static string SearchExpressionGeneralErrorFomatString {
            get {
                return ResourceManager.GetString("SearchExpressionGeneralErrorFomatString", resourceCulture);
            }
        }
        
        public static string SearchHintMessage {
            get {
                return ResourceManager.GetString("SearchHintMessage", resourceCulture);
            }
        }
        
        public static string SearchItemNotSelected {
            get {
                return ResourceManager.GetString("SearchItemNotSelected", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonAddCollisionJournal {
            get {
                return ResourceManager.GetString("SearchPanelButtonAddCollisionJournal", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonAddExpression {
            get {
                return ResourceManager.GetString("SearchPanelButtonAddExpression", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonAddGroup {
            get {
                return ResourceManager.GetString("SearchPanelButtonAddGroup", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonAddRequestReference {
            get {
                return ResourceManager.GetString("SearchPanelButtonAddRequestReference", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonRemoveExpression {
            get {
                return ResourceManager.GetString("SearchPanelButtonRemoveExpression", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonRemoveGroup {
            get {
                return ResourceManager.GetString("SearchPanelButtonRemoveGroup", resourceCulture);
            }
        }
        
        public static string SearchPanelButtonSearchAll {
            get {
                return ResourceManager.GetString("SearchPanelButtonSearchAll", resourceCulture);
            }
        }
        
        public static string SearchPanelCategoryAll {
            get {
                return ResourceManager.GetString("SearchPanelCategoryAll", resourceCulture);
            }
        }
        
        public static string SearchPanelCategoryModelPart {
            get {
                return ResourceManager.GetString("SearchPanelCategoryModelPart", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionContains {
            get {
                return ResourceManager.GetString("SearchPanelConditionContains", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionDefined {
            get {
                return ResourceManager.GetString("SearchPanelConditionDefined", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionDoesNotContain {
            get {
                return ResourceManager.GetString("SearchPanelConditionDoesNotContain", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionEmpty {
            get {
                return ResourceManager.GetString("SearchPanelConditionEmpty", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionEqual {
            get {
                return ResourceManager.GetString("SearchPanelConditionEqual", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionGreater {
            get {
                return ResourceManager.GetString("SearchPanelConditionGreater", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionGreaterOrEqual {
            get {
                return ResourceManager.GetString("SearchPanelConditionGreaterOrEqual", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionLess {
            get {
                return ResourceManager.GetString("SearchPanelConditionLess", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionLessOrEqual {
            get {
                return ResourceManager.GetString("SearchPanelConditionLessOrEqual", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionNotDefined {
            get {
                return ResourceManager.GetString("SearchPanelConditionNotDefined", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionNotEmpty {
            get {
                return ResourceManager.GetString("SearchPanelConditionNotEmpty", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionNotEqual {
            get {
                return ResourceManager.GetString("SearchPanelConditionNotEqual", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionRegexp {
            get {
                return ResourceManager.GetString("SearchPanelConditionRegexp", resourceCulture);
            }
        }
        
        public static string SearchPanelConditionWildcard {
            get {
                return ResourceManager.GetString("SearchPanelConditionWildcard", resourceCulture);
            }
        }
        
        public static string SearchPanelHintPropertyCategory {
            get {
                return ResourceManager.GetString("SearchPanelHintPropertyCategory", resourceCulture);
            }
        }
        
        public static string SearchPanelHintPropertyName {
            get {
                return ResourceManager.GetString("SearchPanelHintPropertyName", resourceCulture);
            }
        }
        
        public static string SearchPanelLabelFoundCount {
            get {
                return ResourceManager.GetString("SearchPanelLabelFoundCount", resourceCulture);
            }
        }
        
        public static string SearchPanelLabelSearching {
            get {
                return ResourceManager.GetString("SearchPanelLabelSearching", resourceCulture);
            }
        }
        
        public static string SearchPanelOperationAnd {
            get {
                return ResourceManager.GetString("SearchPanelOperationAnd", resourceCulture);
            }
        }
        
        public static string SearchPanelOperationOr {
            get {
                return ResourceManager.GetString("SearchPanelOperationOr", resourceCulture);
            }
        }
        
        public static string SearchPanelPredefinedBoolValueFalse {
            get {
                return ResourceManager.GetString("SearchPanelPredefinedBoolValueFalse", resourceCulture);
            }
        }
        
        public static string SearchPanelPredefinedBoolValueTrue {
            get {
                return ResourceManager.GetString("SearchPanelPredefinedBoolValueTrue", resourceCulture);
            }
        }
        
        public static string SearchPanelTextBoxValue {
            get {
                return ResourceManager.GetString("SearchPanelTextBoxValue", resourceCulture);
            }
        }
        
        public static string SearchPanelTextSearchAllowedOnlyInActualVersion {
            get {
                return ResourceManager.GetString("SearchPanelTextSearchAllowedOnlyInActualVersion", resourceCulture);
            }
        }
        
        public static string SearchPanelTitle {
            get {
                return ResourceManager.GetString("SearchPanelTitle", resourceCulture);
            }
        }
        
        public static string SearchSetNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("SearchSetNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string SearchSetReferenceCategory {
            get {
                return ResourceManager.GetString("SearchSetReferenceCategory", resourceCulture);
            }
        }
        
        public static string SearchSets {
            get {
                return ResourceManager.GetString("SearchSets", resourceCulture);
            }
        }
        
        public static string SearchSetSelectionDialogCaption {
            get {
                return ResourceManager.GetString("SearchSetSelectionDialogCaption", resourceCulture);
            }
        }
        
        public static string SearchSetsSortButton {
            get {
                return ResourceManager.GetString("SearchSetsSortButton", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectedStringFormat {
            get {
                return ResourceManager.GetString("SelectedStringFormat", resourceCulture);
            }
        }
        
        public static string SelectionsHeader {
            get {
                return ResourceManager.GetString("SelectionsHeader", resourceCulture);
            }
        }
        
        public static string SelectProject {
            get {
                return ResourceManager.GetString("SelectProject", resourceCulture);
            }
        }
        
        public static string SelectVersionsHeader {
            get {
                return ResourceManager.GetString("SelectVersionsHeader", resourceCulture);
            }
        }
        
        public static string SelfConflictMarkToolTip {
            get {
                return ResourceManager.GetString("SelfConflictMarkToolTip", resourceCulture);
            }
        }
        
        public static string ServerCommonOperationParams {
            get {
                return ResourceManager.GetString("ServerCommonOperationParams", resourceCulture);
            }
        }
        
        public static string ServerOperationKindCollisionsDetection {
            get {
                return ResourceManager.GetString("ServerOperationKindCollisionsDetection", resourceCulture);
            }
        }
        
        public static string ServerOperationKindMetadataUpdate {
            get {
                return ResourceManager.GetString("ServerOperationKindMetadataUpdate", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusBuildingBodies {
            get {
                return ResourceManager.GetString("ServerOperationStatusBuildingBodies", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusBuildingStructure {
            get {
                return ResourceManager.GetString("ServerOperationStatusBuildingStructure", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusBuildingTessellations {
            get {
                return ResourceManager.GetString("ServerOperationStatusBuildingTessellations", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusCanceled {
            get {
                return ResourceManager.GetString("ServerOperationStatusCanceled", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusCancellationRequested {
            get {
                return ResourceManager.GetString("ServerOperationStatusCancellationRequested", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusCloudPointCounting {
            get {
                return ResourceManager.GetString("ServerOperationStatusCloudPointCounting", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusCloudPointDistributing {
            get {
                return ResourceManager.GetString("ServerOperationStatusCloudPointDistributing", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusCloudPointIndexing {
            get {
                return ResourceManager.GetString("ServerOperationStatusCloudPointIndexing", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusConverting {
            get {
                return ResourceManager.GetString("ServerOperationStatusConverting", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusDone {
            get {
                return ResourceManager.GetString("ServerOperationStatusDone", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusDownloading {
            get {
                return ResourceManager.GetString("ServerOperationStatusDownloading", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusError {
            get {
                return ResourceManager.GetString("ServerOperationStatusError", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusModelUpdating {
            get {
                return ResourceManager.GetString("ServerOperationStatusModelUpdating", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusPreparingForUpload {
            get {
                return ResourceManager.GetString("ServerOperationStatusPreparingForUpload", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusQueued {
            get {
                return ResourceManager.GetString("ServerOperationStatusQueued", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusReadingFile {
            get {
                return ResourceManager.GetString("ServerOperationStatusReadingFile", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusStarted {
            get {
                return ResourceManager.GetString("ServerOperationStatusStarted", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusUndefined {
            get {
                return ResourceManager.GetString("ServerOperationStatusUndefined", resourceCulture);
            }
        }
        
        public static string ServerOperationStatusUpload {
            get {
                return ResourceManager.GetString("ServerOperationStatusUpload", resourceCulture);
            }
        }
        
        public static string ServerSettings {
            get {
                return ResourceManager.GetString("ServerSettings", resourceCulture);
            }
        }
        
        public static string SetA {
            get {
                return ResourceManager.GetString("SetA", resourceCulture);
            }
        }
        
        public static string SetB {
            get {
                return ResourceManager.GetString("SetB", resourceCulture);
            }
        }
        
        public static string SetCameraPositionForPhoto {
            get {
                return ResourceManager.GetString("SetCameraPositionForPhoto", resourceCulture);
            }
        }
        
        public static string SettingsChangeDateStringFormat {
            get {
                return ResourceManager.GetString("SettingsChangeDateStringFormat", resourceCulture);
            }
        }
        
        public static string SettingsForIfcTitle {
            get {
                return ResourceManager.GetString("SettingsForIfcTitle", resourceCulture);
            }
        }
        
        public static string ShowHiddenNodes {
            get {
                return ResourceManager.GetString("ShowHiddenNodes", resourceCulture);
            }
        }
        
        public static string ShowIssueCommandCaption {
            get {
                return ResourceManager.GetString("ShowIssueCommandCaption", resourceCulture);
            }
        }
        
        public static string ShowObjectCardDilaog {
            get {
                return ResourceManager.GetString("ShowObjectCardDilaog", resourceCulture);
            }
        }
        
        public static string ShowPanoramas {
            get {
                return ResourceManager.GetString("ShowPanoramas", resourceCulture);
            }
        }
        
        public static string ShowRemarks {
            get {
                return ResourceManager.GetString("ShowRemarks", resourceCulture);
            }
        }
        
        public static string ShowSelectedNodes {
            get {
                return ResourceManager.GetString("ShowSelectedNodes", resourceCulture);
            }
        }
        
        public static string ShowSpacesCaption {
            get {
                return ResourceManager.GetString("ShowSpacesCaption", resourceCulture);
            }
        }
        
        public static string ShowVersionsHint {
            get {
                return ResourceManager.GetString("ShowVersionsHint", resourceCulture);
            }
        }
        
        public static string ShowViewCube {
            get {
                return ResourceManager.GetString("ShowViewCube", resourceCulture);
            }
        }
        
        public static string ShowVoidsCaption {
            get {
                return ResourceManager.GetString("ShowVoidsCaption", resourceCulture);
            }
        }
        
        public static string ShowWeakIssues {
            get {
                return ResourceManager.GetString("ShowWeakIssues", resourceCulture);
            }
        }
        
        public static string SiUnitAcceleration {
            get {
                return ResourceManager.GetString("SiUnitAcceleration", resourceCulture);
            }
        }
        
        public static string SiUnitAcre {
            get {
                return ResourceManager.GetString("SiUnitAcre", resourceCulture);
            }
        }
        
        public static string SiUnitAmpere {
            get {
                return ResourceManager.GetString("SiUnitAmpere", resourceCulture);
            }
        }
        
        public static string SiUnitAngularVelocity {
            get {
                return ResourceManager.GetString("SiUnitAngularVelocity", resourceCulture);
            }
        }
        
        public static string SiUnitAreaDensity {
            get {
                return ResourceManager.GetString("SiUnitAreaDensity", resourceCulture);
            }
        }
        
        public static string SiUnitBecquerel {
            get {
                return ResourceManager.GetString("SiUnitBecquerel", resourceCulture);
            }
        }
        
        public static string SiUnitBtu {
            get {
                return ResourceManager.GetString("SiUnitBtu", resourceCulture);
            }
        }
        
        public static string SiUnitCandela {
            get {
                return ResourceManager.GetString("SiUnitCandela", resourceCulture);
            }
        }
        
        public static string SiUnitCompoundPlaneAngle {
            get {
                return ResourceManager.GetString("SiUnitCompoundPlaneAngle", resourceCulture);
            }
        }
        
        public static string SiUnitCoulomb {
            get {
                return ResourceManager.GetString("SiUnitCoulomb", resourceCulture);
            }
        }
        
        public static string SiUnitCubicCentimeter {
            get {
                return ResourceManager.GetString("SiUnitCubicCentimeter", resourceCulture);
            }
        }
        
        public static string SiUnitCubicFoot {
            get {
                return ResourceManager.GetString("SiUnitCubicFoot", resourceCulture);
            }
        }
        
        public static string SiUnitCubicInch {
            get {
                return ResourceManager.GetString("SiUnitCubicInch", resourceCulture);
            }
        }
        
        public static string SiUnitCubicKilometer {
            get {
                return ResourceManager.GetString("SiUnitCubicKilometer", resourceCulture);
            }
        }
        
        public static string SiUnitCubicMetre {
            get {
                return ResourceManager.GetString("SiUnitCubicMetre", resourceCulture);
            }
        }
        
        public static string SiUnitCubicMile {
            get {
                return ResourceManager.GetString("SiUnitCubicMile", resourceCulture);
            }
        }
        
        public static string SiUnitCubicMillimeter {
            get {
                return ResourceManager.GetString("SiUnitCubicMillimeter", resourceCulture);
            }
        }
        
        public static string SiUnitCubicYard {
            get {
                return ResourceManager.GetString("SiUnitCubicYard", resourceCulture);
            }
        }
        
        public static string SiUnitCurvature {
            get {
                return ResourceManager.GetString("SiUnitCurvature", resourceCulture);
            }
        }
        
        public static string SiUnitDay {
            get {
                return ResourceManager.GetString("SiUnitDay", resourceCulture);
            }
        }
        
        public static string SiUnitDegree {
            get {
                return ResourceManager.GetString("SiUnitDegree", resourceCulture);
            }
        }
        
        public static string SiUnitDegreeCelsius {
            get {
                return ResourceManager.GetString("SiUnitDegreeCelsius", resourceCulture);
            }
        }
        
        public static string SiUnitDynamicViscosity {
            get {
                return ResourceManager.GetString("SiUnitDynamicViscosity", resourceCulture);
            }
        }
        
        public static string SiUnitFarad {
            get {
                return ResourceManager.GetString("SiUnitFarad", resourceCulture);
            }
        }
        
        public static string SiUnitFluidOunceUk {
            get {
                return ResourceManager.GetString("SiUnitFluidOunceUk", resourceCulture);
            }
        }
        
        public static string SiUnitFluidOunceUs {
            get {
                return ResourceManager.GetString("SiUnitFluidOunceUs", resourceCulture);
            }
        }
        
        public static string SiUnitFoot {
            get {
                return ResourceManager.GetString("SiUnitFoot", resourceCulture);
            }
        }
        
        public static string SiUnitGallonUk {
            get {
                return ResourceManager.GetString("SiUnitGallonUk", resourceCulture);
            }
        }
        
        public static string SiUnitGallonUs {
            get {
                return ResourceManager.GetString("SiUnitGallonUs", resourceCulture);
            }
        }
        
        public static string SiUnitGram {
            get {
                return ResourceManager.GetString("SiUnitGram", resourceCulture);
            }
        }
        
        public static string SiUnitGray {
            get {
                return ResourceManager.GetString("SiUnitGray", resourceCulture);
            }
        }
        
        public static string SiUnitHeatFluxdensity {
            get {
                return ResourceManager.GetString("SiUnitHeatFluxdensity", resourceCulture);
            }
        }
        
        public static string SiUnitHeatingValue {
            get {
                return ResourceManager.GetString("SiUnitHeatingValue", resourceCulture);
            }
        }
        
        public static string SiUnitHenry {
            get {
                return ResourceManager.GetString("SiUnitHenry", resourceCulture);
            }
        }
        
        public static string SiUnitHertz {
            get {
                return ResourceManager.GetString("SiUnitHertz", resourceCulture);
            }
        }
        
        public static string SiUnitHour {
            get {
                return ResourceManager.GetString("SiUnitHour", resourceCulture);
            }
        }
        
        public static string SiUnitInch {
            get {
                return ResourceManager.GetString("SiUnitInch", resourceCulture);
            }
        }
        
        public static string SiUnitIntegerCountrate {
            get {
                return ResourceManager.GetString("SiUnitIntegerCountrate", resourceCulture);
            }
        }
        
        public static string SiUnitIonConcentration {
            get {
                return ResourceManager.GetString("SiUnitIonConcentration", resourceCulture);
            }
        }
        
        public static string SiUnitIsothermalMoistureCapacity {
            get {
                return ResourceManager.GetString("SiUnitIsothermalMoistureCapacity", resourceCulture);
            }
        }
        
        public static string SiUnitJoule {
            get {
                return ResourceManager.GetString("SiUnitJoule", resourceCulture);
            }
        }
        
        public static string SiUnitKelvin {
            get {
                return ResourceManager.GetString("SiUnitKelvin", resourceCulture);
            }
        }
        
        public static string SiUnitKilometer {
            get {
                return ResourceManager.GetString("SiUnitKilometer", resourceCulture);
            }
        }
        
        public static string SiUnitKinematicViscosity {
            get {
                return ResourceManager.GetString("SiUnitKinematicViscosity", resourceCulture);
            }
        }
        
        public static string SiUnitKip {
            get {
                return ResourceManager.GetString("SiUnitKip", resourceCulture);
            }
        }
        
        public static string SiUnitKsi {
            get {
                return ResourceManager.GetString("SiUnitKsi", resourceCulture);
            }
        }
        
        public static string SiUnitLbf {
            get {
                return ResourceManager.GetString("SiUnitLbf", resourceCulture);
            }
        }
        
        public static string SiUnitLinearForce {
            get {
                return ResourceManager.GetString("SiUnitLinearForce", resourceCulture);
            }
        }
        
        public static string SiUnitLinearMoment {
            get {
                return ResourceManager.GetString("SiUnitLinearMoment", resourceCulture);
            }
        }
        
        public static string SiUnitLinearStiffness {
            get {
                return ResourceManager.GetString("SiUnitLinearStiffness", resourceCulture);
            }
        }
        
        public static string SiUnitLinearVelocity {
            get {
                return ResourceManager.GetString("SiUnitLinearVelocity", resourceCulture);
            }
        }
        
        public static string SiUnitLitre {
            get {
                return ResourceManager.GetString("SiUnitLitre", resourceCulture);
            }
        }
        
        public static string SiUnitLumen {
            get {
                return ResourceManager.GetString("SiUnitLumen", resourceCulture);
            }
        }
        
        public static string SiUnitLuminousIntensityDistribution {
            get {
                return ResourceManager.GetString("SiUnitLuminousIntensityDistribution", resourceCulture);
            }
        }
        
        public static string SiUnitLux {
            get {
                return ResourceManager.GetString("SiUnitLux", resourceCulture);
            }
        }
        
        public static string SiUnitMassDensity {
            get {
                return ResourceManager.GetString("SiUnitMassDensity", resourceCulture);
            }
        }
        
        public static string SiUnitMassFlowrate {
            get {
                return ResourceManager.GetString("SiUnitMassFlowrate", resourceCulture);
            }
        }
        
        public static string SiUnitMassperLength {
            get {
                return ResourceManager.GetString("SiUnitMassperLength", resourceCulture);
            }
        }
        
        public static string SiUnitMetre {
            get {
                return ResourceManager.GetString("SiUnitMetre", resourceCulture);
            }
        }
        
        public static string SiUnitMile {
            get {
                return ResourceManager.GetString("SiUnitMile", resourceCulture);
            }
        }
        
        public static string SiUnitMinute {
            get {
                return ResourceManager.GetString("SiUnitMinute", resourceCulture);
            }
        }
        
        public static string SiUnitModulusOfElasticity {
            get {
                return ResourceManager.GetString("SiUnitModulusOfElasticity", resourceCulture);
            }
        }
        
        public static string SiUnitModulusOfLinearSubgradeReaction {
            get {
                return ResourceManager.GetString("SiUnitModulusOfLinearSubgradeReaction", resourceCulture);
            }
        }
        
        public static string SiUnitModulusOfRotationalSubgradeReaction {
            get {
                return ResourceManager.GetString("SiUnitModulusOfRotationalSubgradeReaction", resourceCulture);
            }
        }
        
        public static string SiUnitModulusOfSubgradereaction {
            get {
                return ResourceManager.GetString("SiUnitModulusOfSubgradereaction", resourceCulture);
            }
        }
        
        public static string SiUnitMoisturedIffusivity {
            get {
                return ResourceManager.GetString("SiUnitMoisturedIffusivity", resourceCulture);
            }
        }
        
        public static string SiUnitMole {
            get {
                return ResourceManager.GetString("SiUnitMole", resourceCulture);
            }
        }
        
        public static string SiUnitMolecularWeight {
            get {
                return ResourceManager.GetString("SiUnitMolecularWeight", resourceCulture);
            }
        }
        
        public static string SiUnitMomentOfInertia {
            get {
                return ResourceManager.GetString("SiUnitMomentOfInertia", resourceCulture);
            }
        }
        
        public static string SiUnitNewton {
            get {
                return ResourceManager.GetString("SiUnitNewton", resourceCulture);
            }
        }
        
        public static string SiUnitOhm {
            get {
                return ResourceManager.GetString("SiUnitOhm", resourceCulture);
            }
        }
        
        public static string SiUnitOunce {
            get {
                return ResourceManager.GetString("SiUnitOunce", resourceCulture);
            }
        }
        
        public static string SiUnitPascal {
            get {
                return ResourceManager.GetString("SiUnitPascal", resourceCulture);
            }
        }
        
        public static string SiUnitPh {
            get {
                return ResourceManager.GetString("SiUnitPh", resourceCulture);
            }
        }
        
        public static string SiUnitPintUk {
            get {
                return ResourceManager.GetString("SiUnitPintUk", resourceCulture);
            }
        }
        
        public static string SiUnitPintUs {
            get {
                return ResourceManager.GetString("SiUnitPintUs", resourceCulture);
            }
        }
        
        public static string SiUnitPlanarForce {
            get {
                return ResourceManager.GetString("SiUnitPlanarForce", resourceCulture);
            }
        }
        
        public static string SiUnitPound {
            get {
                return ResourceManager.GetString("SiUnitPound", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixAtto {
            get {
                return ResourceManager.GetString("SiUnitPrefixAtto", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixCenti {
            get {
                return ResourceManager.GetString("SiUnitPrefixCenti", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixDeca {
            get {
                return ResourceManager.GetString("SiUnitPrefixDeca", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixDeci {
            get {
                return ResourceManager.GetString("SiUnitPrefixDeci", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixExa {
            get {
                return ResourceManager.GetString("SiUnitPrefixExa", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixFemto {
            get {
                return ResourceManager.GetString("SiUnitPrefixFemto", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixGiga {
            get {
                return ResourceManager.GetString("SiUnitPrefixGiga", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixHecto {
            get {
                return ResourceManager.GetString("SiUnitPrefixHecto", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixKilo {
            get {
                return ResourceManager.GetString("SiUnitPrefixKilo", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixMega {
            get {
                return ResourceManager.GetString("SiUnitPrefixMega", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixMicro {
            get {
                return ResourceManager.GetString("SiUnitPrefixMicro", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixMilli {
            get {
                return ResourceManager.GetString("SiUnitPrefixMilli", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixNano {
            get {
                return ResourceManager.GetString("SiUnitPrefixNano", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixPeta {
            get {
                return ResourceManager.GetString("SiUnitPrefixPeta", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixPico {
            get {
                return ResourceManager.GetString("SiUnitPrefixPico", resourceCulture);
            }
        }
        
        public static string SiUnitPrefixTera {
            get {
                return ResourceManager.GetString("SiUnitPrefixTera", resourceCulture);
            }
        }
        
        public static string SiUnitPsi {
            get {
                return ResourceManager.GetString("SiUnitPsi", resourceCulture);
            }
        }
        
        public static string SiUnitRadian {
            get {
                return ResourceManager.GetString("SiUnitRadian", resourceCulture);
            }
        }
        
        public static string SiUnitRotationalFrequency {
            get {
                return ResourceManager.GetString("SiUnitRotationalFrequency", resourceCulture);
            }
        }
        
        public static string SiUnitRotationalMass {
            get {
                return ResourceManager.GetString("SiUnitRotationalMass", resourceCulture);
            }
        }
        
        public static string SiUnitRotationalStiffness {
            get {
                return ResourceManager.GetString("SiUnitRotationalStiffness", resourceCulture);
            }
        }
        
        public static string SiUnitSecond {
            get {
                return ResourceManager.GetString("SiUnitSecond", resourceCulture);
            }
        }
        
        public static string SiUnitSectionAreaIntegral {
            get {
                return ResourceManager.GetString("SiUnitSectionAreaIntegral", resourceCulture);
            }
        }
        
        public static string SiUnitSectionModulus {
            get {
                return ResourceManager.GetString("SiUnitSectionModulus", resourceCulture);
            }
        }
        
        public static string SiUnitShearModulus {
            get {
                return ResourceManager.GetString("SiUnitShearModulus", resourceCulture);
            }
        }
        
        public static string SiUnitSiemens {
            get {
                return ResourceManager.GetString("SiUnitSiemens", resourceCulture);
            }
        }
        
        public static string SiUnitSievert {
            get {
                return ResourceManager.GetString("SiUnitSievert", resourceCulture);
            }
        }
        
        public static string SiUnitSoundPower {
            get {
                return ResourceManager.GetString("SiUnitSoundPower", resourceCulture);
            }
        }
        
        public static string SiUnitSoundPowerLevel {
            get {
                return ResourceManager.GetString("SiUnitSoundPowerLevel", resourceCulture);
            }
        }
        
        public static string SiUnitSoundPressure {
            get {
                return ResourceManager.GetString("SiUnitSoundPressure", resourceCulture);
            }
        }
        
        public static string SiUnitSoundPressureLevel {
            get {
                return ResourceManager.GetString("SiUnitSoundPressureLevel", resourceCulture);
            }
        }
        
        public static string SiUnitSpecificHeatCapacity {
            get {
                return ResourceManager.GetString("SiUnitSpecificHeatCapacity", resourceCulture);
            }
        }
        
        public static string SiUnitSquareFoot {
            get {
                return ResourceManager.GetString("SiUnitSquareFoot", resourceCulture);
            }
        }
        
        public static string SiUnitSquareInch {
            get {
                return ResourceManager.GetString("SiUnitSquareInch", resourceCulture);
            }
        }
        
        public static string SiUnitSquareMetre {
            get {
                return ResourceManager.GetString("SiUnitSquareMetre", resourceCulture);
            }
        }
        
        public static string SiUnitSquareMile {
            get {
                return ResourceManager.GetString("SiUnitSquareMile", resourceCulture);
            }
        }
        
        public static string SiUnitSquareYard {
            get {
                return ResourceManager.GetString("SiUnitSquareYard", resourceCulture);
            }
        }
        
        public static string SiUnitSteradian {
            get {
                return ResourceManager.GetString("SiUnitSteradian", resourceCulture);
            }
        }
        
        public static string SiUnitTemperatureGradient {
            get {
                return ResourceManager.GetString("SiUnitTemperatureGradient", resourceCulture);
            }
        }
        
        public static string SiUnitTemperatureRateOfChange {
            get {
                return ResourceManager.GetString("SiUnitTemperatureRateOfChange", resourceCulture);
            }
        }
        
        public static string SiUnitTesla {
            get {
                return ResourceManager.GetString("SiUnitTesla", resourceCulture);
            }
        }
        
        public static string SiUnitThermalAdmittance {
            get {
                return ResourceManager.GetString("SiUnitThermalAdmittance", resourceCulture);
            }
        }
        
        public static string SiUnitThermalConductance {
            get {
                return ResourceManager.GetString("SiUnitThermalConductance", resourceCulture);
            }
        }
        
        public static string SiUnitThermalExpansionCoefficient {
            get {
                return ResourceManager.GetString("SiUnitThermalExpansionCoefficient", resourceCulture);
            }
        }
        
        public static string SiUnitThermalResistance {
            get {
                return ResourceManager.GetString("SiUnitThermalResistance", resourceCulture);
            }
        }
        
        public static string SiUnitThermalTransmittance {
            get {
                return ResourceManager.GetString("SiUnitThermalTransmittance", resourceCulture);
            }
        }
        
        public static string SiUnitTonUk {
            get {
                return ResourceManager.GetString("SiUnitTonUk", resourceCulture);
            }
        }
        
        public static string SiUnitTonUs {
            get {
                return ResourceManager.GetString("SiUnitTonUs", resourceCulture);
            }
        }
        
        public static string SiUnitTorque {
            get {
                return ResourceManager.GetString("SiUnitTorque", resourceCulture);
            }
        }
        
        public static string SiUnitUserDefined {
            get {
                return ResourceManager.GetString("SiUnitUserDefined", resourceCulture);
            }
        }
        
        public static string SiUnitVaporPermeability {
            get {
                return ResourceManager.GetString("SiUnitVaporPermeability", resourceCulture);
            }
        }
        
        public static string SiUnitVolt {
            get {
                return ResourceManager.GetString("SiUnitVolt", resourceCulture);
            }
        }
        
        public static string SiUnitVolumetricFlowRate {
            get {
                return ResourceManager.GetString("SiUnitVolumetricFlowRate", resourceCulture);
            }
        }
        
        public static string SiUnitWarpingConstant {
            get {
                return ResourceManager.GetString("SiUnitWarpingConstant", resourceCulture);
            }
        }
        
        public static string SiUnitWarpingMoment {
            get {
                return ResourceManager.GetString("SiUnitWarpingMoment", resourceCulture);
            }
        }
        
        public static string SiUnitWatt {
            get {
                return ResourceManager.GetString("SiUnitWatt", resourceCulture);
            }
        }
        
        public static string SiUnitWeber {
            get {
                return ResourceManager.GetString("SiUnitWeber", resourceCulture);
            }
        }
        
        public static string SiUnitYard {
            get {
                return ResourceManager.GetString("SiUnitYard", resourceCulture);
            }
        }
        
        public static string SmallObjectsSize {
            get {
                return ResourceManager.GetString("SmallObjectsSize", resourceCulture);
            }
        }
        
        public static string SolidDisabledToRunTest {
            get {
                return ResourceManager.GetString("SolidDisabledToRunTest", resourceCulture);
            }
        }
        
        public static string SolidInitializeErrorToRunTest {
            get {
                return ResourceManager.GetString("SolidInitializeErrorToRunTest", resourceCulture);
            }
        }
        
        public static string SortingMenuHeader {
            get {
                return ResourceManager.GetString("SortingMenuHeader", resourceCulture);
            }
        }
        
        public static string SourceFileShouldBeLocatedOnPilotStorageWarning {
            get {
                return ResourceManager.GetString("SourceFileShouldBeLocatedOnPilotStorageWarning", resourceCulture);
            }
        }
        
        public static string SourceFilesProcessing {
            get {
                return ResourceManager.GetString("SourceFilesProcessing", resourceCulture);
            }
        }
        
        public static string SourceFolderShouldBeLocatedOnPilotStorageWarning {
            get {
                return ResourceManager.GetString("SourceFolderShouldBeLocatedOnPilotStorageWarning", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareCentimeter {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareCentimeter", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareFoot {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareFoot", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareInch {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareInch", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareKilometer {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareKilometer", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareMeter {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareMeter", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareMile {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareMile", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitSquareMillimeter {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitSquareMillimeter", resourceCulture);
            }
        }
        
        public static string SquareMeasurementUnitsTitle {
            get {
                return ResourceManager.GetString("SquareMeasurementUnitsTitle", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string StartSearchPhraseTokenHint {
            get {
                return ResourceManager.GetString("StartSearchPhraseTokenHint", resourceCulture);
            }
        }
        
        public static string StateArgumentTokenError {
            get {
                return ResourceManager.GetString("StateArgumentTokenError", resourceCulture);
            }
        }
        
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        public static string StringCanNotBeEmpty {
            get {
                return ResourceManager.GetString("StringCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string StyleByDefault {
            get {
                return ResourceManager.GetString("StyleByDefault", resourceCulture);
            }
        }
        
        public static string StyleManagerTitle {
            get {
                return ResourceManager.GetString("StyleManagerTitle", resourceCulture);
            }
        }
        
        public static string StyleSettings {
            get {
                return ResourceManager.GetString("StyleSettings", resourceCulture);
            }
        }
        
        public static string StylesTitle {
            get {
                return ResourceManager.GetString("StylesTitle", resourceCulture);
            }
        }
        
        public static string Surfaces {
            get {
                return ResourceManager.GetString("Surfaces", resourceCulture);
            }
        }
        
        public static string TessellationDetailLevelExtraLow {
            get {
                return ResourceManager.GetString("TessellationDetailLevelExtraLow", resourceCulture);
            }
        }
        
        public static string TessellationDetailLevelHigh {
            get {
                return ResourceManager.GetString("TessellationDetailLevelHigh", resourceCulture);
            }
        }
        
        public static string TessellationDetailLevelLow {
            get {
                return ResourceManager.GetString("TessellationDetailLevelLow", resourceCulture);
            }
        }
        
        public static string TessellationDetailLevelMedium {
            get {
                return ResourceManager.GetString("TessellationDetailLevelMedium", resourceCulture);
            }
        }
        
        public static string Tolerance {
            get {
                return ResourceManager.GetString("Tolerance", resourceCulture);
            }
        }
        
        public static string TranslateModelPart {
            get {
                return ResourceManager.GetString("TranslateModelPart", resourceCulture);
            }
        }
        
        public static string TrueNorthCategoryFormatString {
            get {
                return ResourceManager.GetString("TrueNorthCategoryFormatString", resourceCulture);
            }
        }
        
        public static string TypeArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TypeArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TypeArgumentTokenError {
            get {
                return ResourceManager.GetString("TypeArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TypeCommaTokenHint {
            get {
                return ResourceManager.GetString("TypeCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TypeDescription {
            get {
                return ResourceManager.GetString("TypeDescription", resourceCulture);
            }
        }
        
        public static string TypesListTooltip {
            get {
                return ResourceManager.GetString("TypesListTooltip", resourceCulture);
            }
        }
        
        public static string TypeTokenAlias {
            get {
                return ResourceManager.GetString("TypeTokenAlias", resourceCulture);
            }
        }
        
        public static string TypeTokenAliasHint {
            get {
                return ResourceManager.GetString("TypeTokenAliasHint", resourceCulture);
            }
        }
        
        public static string UnableToSelectTheSourceFile {
            get {
                return ResourceManager.GetString("UnableToSelectTheSourceFile", resourceCulture);
            }
        }
        
        public static string UnableToSelectTheSourceFolder {
            get {
                return ResourceManager.GetString("UnableToSelectTheSourceFolder", resourceCulture);
            }
        }
        
        public static string UnchangedCaption {
            get {
                return ResourceManager.GetString("UnchangedCaption", resourceCulture);
            }
        }
        
        public static string UnclosedSolidMarkToolTip {
            get {
                return ResourceManager.GetString("UnclosedSolidMarkToolTip", resourceCulture);
            }
        }
        
        public static string UniteCoplanarFacesInBrepModels {
            get {
                return ResourceManager.GetString("UniteCoplanarFacesInBrepModels", resourceCulture);
            }
        }
        
        public static string UnlinkVirtualOriginSource {
            get {
                return ResourceManager.GetString("UnlinkVirtualOriginSource", resourceCulture);
            }
        }
        
        public static string UnloadedPartInfo {
            get {
                return ResourceManager.GetString("UnloadedPartInfo", resourceCulture);
            }
        }
        
        public static string UnloadModelPart {
            get {
                return ResourceManager.GetString("UnloadModelPart", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdateModelPartErrorText {
            get {
                return ResourceManager.GetString("UpdateModelPartErrorText", resourceCulture);
            }
        }
        
        public static string UpdateModelPartStateError {
            get {
                return ResourceManager.GetString("UpdateModelPartStateError", resourceCulture);
            }
        }
        
        public static string UpdateModelViewpoint {
            get {
                return ResourceManager.GetString("UpdateModelViewpoint", resourceCulture);
            }
        }
        
        public static string UseEdgesSimplifier {
            get {
                return ResourceManager.GetString("UseEdgesSimplifier", resourceCulture);
            }
        }
        
        public static string UseMeshProcessor {
            get {
                return ResourceManager.GetString("UseMeshProcessor", resourceCulture);
            }
        }
        
        public static string UseOptimizedBrepModelBuildingAlgorithm {
            get {
                return ResourceManager.GetString("UseOptimizedBrepModelBuildingAlgorithm", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        public static string UsingMeshProcessorWarnMessage {
            get {
                return ResourceManager.GetString("UsingMeshProcessorWarnMessage", resourceCulture);
            }
        }
        
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        public static string VCRedistrNotInstalled {
            get {
                return ResourceManager.GetString("VCRedistrNotInstalled", resourceCulture);
            }
        }
        
        public static string VerificationNameTitle {
            get {
                return ResourceManager.GetString("VerificationNameTitle", resourceCulture);
            }
        }
        
        public static string VerificationSettingsAttributes {
            get {
                return ResourceManager.GetString("VerificationSettingsAttributes", resourceCulture);
            }
        }
        
        public static string VerificationSettingsCollisions {
            get {
                return ResourceManager.GetString("VerificationSettingsCollisions", resourceCulture);
            }
        }
        
        public static string VerificationSettingsCollisionsIncludingTouches {
            get {
                return ResourceManager.GetString("VerificationSettingsCollisionsIncludingTouches", resourceCulture);
            }
        }
        
        public static string VerificationSettingsDistance {
            get {
                return ResourceManager.GetString("VerificationSettingsDistance", resourceCulture);
            }
        }
        
        public static string VerificationSettingsModelParts {
            get {
                return ResourceManager.GetString("VerificationSettingsModelParts", resourceCulture);
            }
        }
        
        public static string VerificationSettingsStartAutomatically {
            get {
                return ResourceManager.GetString("VerificationSettingsStartAutomatically", resourceCulture);
            }
        }
        
        public static string VerificationSettingsTypes {
            get {
                return ResourceManager.GetString("VerificationSettingsTypes", resourceCulture);
            }
        }
        
        public static string VersionsToCompareHeader {
            get {
                return ResourceManager.GetString("VersionsToCompareHeader", resourceCulture);
            }
        }
        
        public static string ViewCubeOrthogonal {
            get {
                return ResourceManager.GetString("ViewCubeOrthogonal", resourceCulture);
            }
        }
        
        public static string ViewerOptions {
            get {
                return ResourceManager.GetString("ViewerOptions", resourceCulture);
            }
        }
        
        public static string ViewMode {
            get {
                return ResourceManager.GetString("ViewMode", resourceCulture);
            }
        }
        
        public static string ViewpointCameraPosition {
            get {
                return ResourceManager.GetString("ViewpointCameraPosition", resourceCulture);
            }
        }
        
        public static string ViewpointClipBoxes {
            get {
                return ResourceManager.GetString("ViewpointClipBoxes", resourceCulture);
            }
        }
        
        public static string ViewpointClipPlanes {
            get {
                return ResourceManager.GetString("ViewpointClipPlanes", resourceCulture);
            }
        }
        
        public static string ViewpointCreatedByDateStringFormat {
            get {
                return ResourceManager.GetString("ViewpointCreatedByDateStringFormat", resourceCulture);
            }
        }
        
        public static string ViewpointFullScreenshoot {
            get {
                return ResourceManager.GetString("ViewpointFullScreenshoot", resourceCulture);
            }
        }
        
        public static string ViewpointHiddenNodes {
            get {
                return ResourceManager.GetString("ViewpointHiddenNodes", resourceCulture);
            }
        }
        
        public static string ViewpointLoadedStates {
            get {
                return ResourceManager.GetString("ViewpointLoadedStates", resourceCulture);
            }
        }
        
        public static string ViewpointNotSelected {
            get {
                return ResourceManager.GetString("ViewpointNotSelected", resourceCulture);
            }
        }
        
        public static string Viewpoints {
            get {
                return ResourceManager.GetString("Viewpoints", resourceCulture);
            }
        }
        
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
        
        public static string WrongInputStringFormatString {
            get {
                return ResourceManager.GetString("WrongInputStringFormatString", resourceCulture);
            }
        }
        
        public static string XPropertyName {
            get {
                return ResourceManager.GetString("XPropertyName", resourceCulture);
            }
        }
        
        public static string YesString {
            get {
                return ResourceManager.GetString("YesString", resourceCulture);
            }
        }
        
        public static string YPropertyName {
            get {
                return ResourceManager.GetString("YPropertyName", resourceCulture);
            }
        }
        
        public static string ZoomExtents {
            get {
                return ResourceManager.GetString("ZoomExtents", resourceCulture);
            }
        }
        
        public static string ZoomExtentsSelected {
            get {
                return ResourceManager.GetString("ZoomExtentsSelected", resourceCulture);
            }
        }
        
        public static string ZPropertyName {
            get {
                return ResourceManager.GetString("ZPropertyName", resourceCulture);
            }
        }
        
        public static string СreateTitle {
            get {
                return ResourceManager.GetString("СreateTitle", resourceCulture);
            }
        }
    }
}
