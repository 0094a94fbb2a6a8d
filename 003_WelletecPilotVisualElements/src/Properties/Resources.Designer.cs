namespace Welletec.Pilot.VisualElements.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletec.Pilot.VisualElements.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string AboutProgramFormatCaption {
            get {
                return ResourceManager.GetString("AboutProgramFormatCaption", resourceCulture);
            }
        }
        
        public static string AccountCommandCaption {
            get {
                return ResourceManager.GetString("AccountCommandCaption", resourceCulture);
            }
        }
        
        public static string AccountDialogCaption {
            get {
                return ResourceManager.GetString("AccountDialogCaption", resourceCulture);
            }
        }
        
        public static string ActiveString {
            get {
                return ResourceManager.GetString("ActiveString", resourceCulture);
            }
        }
        
        public static string AddBookmark {
            get {
                return ResourceManager.GetString("AddBookmark", resourceCulture);
            }
        }
        
        public static string Added {
            get {
                return ResourceManager.GetString("Added", resourceCulture);
            }
        }
        
        public static string additionalInfoExpander {
            get {
                return ResourceManager.GetString("additionalInfoExpander", resourceCulture);
            }
        }
        
        public static string AddSourceDocumentsHint {
            get {
                return ResourceManager.GetString("AddSourceDocumentsHint", resourceCulture);
            }
        }
        
        public static string AddString {
            get {
                return ResourceManager.GetString("AddString", resourceCulture);
            }
        }
        
        public static string AllFilesFilterString {
            get {
                return ResourceManager.GetString("AllFilesFilterString", resourceCulture);
            }
        }
        
        public static string AllMyAliasHint {
            get {
                return ResourceManager.GetString("AllMyAliasHint", resourceCulture);
            }
        }
        
        public static string AllMyTokenAlias {
            get {
                return ResourceManager.GetString("AllMyTokenAlias", resourceCulture);
            }
        }
        
        public static string AnnotationMessagesChanged {
            get {
                return ResourceManager.GetString("AnnotationMessagesChanged", resourceCulture);
            }
        }
        
        public static string AnnotationsAdded {
            get {
                return ResourceManager.GetString("AnnotationsAdded", resourceCulture);
            }
        }
        
        public static string AnnotationsChanged {
            get {
                return ResourceManager.GetString("AnnotationsChanged", resourceCulture);
            }
        }
        
        public static string AnnotationSearchContextAllVersions {
            get {
                return ResourceManager.GetString("AnnotationSearchContextAllVersions", resourceCulture);
            }
        }
        
        public static string AnnotationSearchContextCurrentVersion {
            get {
                return ResourceManager.GetString("AnnotationSearchContextCurrentVersion", resourceCulture);
            }
        }
        
        public static string AnswerProduct {
            get {
                return ResourceManager.GetString("AnswerProduct", resourceCulture);
            }
        }
        
        public static string ApplyString {
            get {
                return ResourceManager.GetString("ApplyString", resourceCulture);
            }
        }
        
        public static string ArgumentTokenGeneralError {
            get {
                return ResourceManager.GetString("ArgumentTokenGeneralError", resourceCulture);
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
        
        public static string AttributeMeTokenHint {
            get {
                return ResourceManager.GetString("AttributeMeTokenHint", resourceCulture);
            }
        }
        
        public static string AttributesChanged {
            get {
                return ResourceManager.GetString("AttributesChanged", resourceCulture);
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
        
        public static string AttributeTypeBool {
            get {
                return ResourceManager.GetString("AttributeTypeBool", resourceCulture);
            }
        }
        
        public static string AttributeTypeDate {
            get {
                return ResourceManager.GetString("AttributeTypeDate", resourceCulture);
            }
        }
        
        public static string AttributeTypeElementBook {
            get {
                return ResourceManager.GetString("AttributeTypeElementBook", resourceCulture);
            }
        }
        
        public static string AttributeTypeNumber {
            get {
                return ResourceManager.GetString("AttributeTypeNumber", resourceCulture);
            }
        }
        
        public static string AttributeTypeOrgUnit {
            get {
                return ResourceManager.GetString("AttributeTypeOrgUnit", resourceCulture);
            }
        }
        
        public static string AttributeTypeString {
            get {
                return ResourceManager.GetString("AttributeTypeString", resourceCulture);
            }
        }
        
        public static string AttributeTypeUserState {
            get {
                return ResourceManager.GetString("AttributeTypeUserState", resourceCulture);
            }
        }
        
        public static string AttributeUniquenessNone {
            get {
                return ResourceManager.GetString("AttributeUniquenessNone", resourceCulture);
            }
        }
        
        public static string AttributeUniquenessProhibited {
            get {
                return ResourceManager.GetString("AttributeUniquenessProhibited", resourceCulture);
            }
        }
        
        public static string AttributeUniquenessWarning {
            get {
                return ResourceManager.GetString("AttributeUniquenessWarning", resourceCulture);
            }
        }
        
        public static string AUIDSavePassword {
            get {
                return ResourceManager.GetString("AUIDSavePassword", resourceCulture);
            }
        }
        
        public static string AuthorArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("AuthorArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string AuthorCommaTokenHint {
            get {
                return ResourceManager.GetString("AuthorCommaTokenHint", resourceCulture);
            }
        }
        
        public static string AuthorTokenAlias {
            get {
                return ResourceManager.GetString("AuthorTokenAlias", resourceCulture);
            }
        }
        
        public static string AuthorTokenAliasHint {
            get {
                return ResourceManager.GetString("AuthorTokenAliasHint", resourceCulture);
            }
        }
        
        public static string BelongsToArgumentTokenError {
            get {
                return ResourceManager.GetString("BelongsToArgumentTokenError", resourceCulture);
            }
        }
        
        public static string BelongsToTokenAlias {
            get {
                return ResourceManager.GetString("BelongsToTokenAlias", resourceCulture);
            }
        }
        
        public static string BelongsToTokenHint {
            get {
                return ResourceManager.GetString("BelongsToTokenHint", resourceCulture);
            }
        }
        
        public static string BoolArgumentTokenError {
            get {
                return ResourceManager.GetString("BoolArgumentTokenError", resourceCulture);
            }
        }
        
        public static string Bytes {
            get {
                return ResourceManager.GetString("Bytes", resourceCulture);
            }
        }
        
        public static string CancelString {
            get {
                return ResourceManager.GetString("CancelString", resourceCulture);
            }
        }
        
        public static string CannotRender {
            get {
                return ResourceManager.GetString("CannotRender", resourceCulture);
            }
        }
        
        public static string CertMgrLink {
            get {
                return ResourceManager.GetString("CertMgrLink", resourceCulture);
            }
        }
        
        public static string ChangedByArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("ChangedByArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string ChangedByCommaTokenHint {
            get {
                return ResourceManager.GetString("ChangedByCommaTokenHint", resourceCulture);
            }
        }
        
        public static string ChangedByTokenAlias {
            get {
                return ResourceManager.GetString("ChangedByTokenAlias", resourceCulture);
            }
        }
        
        public static string ChangedByTokenAliasHint {
            get {
                return ResourceManager.GetString("ChangedByTokenAliasHint", resourceCulture);
            }
        }
        
        public static string ChangedTokenAlias {
            get {
                return ResourceManager.GetString("ChangedTokenAlias", resourceCulture);
            }
        }
        
        public static string ChangedTokenAliasHint {
            get {
                return ResourceManager.GetString("ChangedTokenAliasHint", resourceCulture);
            }
        }
        
        public static string CheckAll {
            get {
                return ResourceManager.GetString("CheckAll", resourceCulture);
            }
        }
        
        public static string CheckConnection {
            get {
                return ResourceManager.GetString("CheckConnection", resourceCulture);
            }
        }
        
        public static string chkProxyConnection {
            get {
                return ResourceManager.GetString("chkProxyConnection", resourceCulture);
            }
        }
        
        public static string CloseString {
            get {
                return ResourceManager.GetString("CloseString", resourceCulture);
            }
        }
        
        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        public static string CollapseString {
            get {
                return ResourceManager.GetString("CollapseString", resourceCulture);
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
        
        public static string CommandRenameCaption {
            get {
                return ResourceManager.GetString("CommandRenameCaption", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string CompareSelectedPages {
            get {
                return ResourceManager.GetString("CompareSelectedPages", resourceCulture);
            }
        }
        
        public static string CompareToggleButtonAuto {
            get {
                return ResourceManager.GetString("CompareToggleButtonAuto", resourceCulture);
            }
        }
        
        public static string CompareToggleButtonManual {
            get {
                return ResourceManager.GetString("CompareToggleButtonManual", resourceCulture);
            }
        }
        
        public static string CompareToggleButtonOverlay {
            get {
                return ResourceManager.GetString("CompareToggleButtonOverlay", resourceCulture);
            }
        }
        
        public static string CompareToggleButtonText {
            get {
                return ResourceManager.GetString("CompareToggleButtonText", resourceCulture);
            }
        }
        
        public static string ConnectionSettingsCommandCaption {
            get {
                return ResourceManager.GetString("ConnectionSettingsCommandCaption", resourceCulture);
            }
        }
        
        public static string ContentChanged {
            get {
                return ResourceManager.GetString("ContentChanged", resourceCulture);
            }
        }
        
        public static string CopyString {
            get {
                return ResourceManager.GetString("CopyString", resourceCulture);
            }
        }
        
        public static string CreatedTokenAlias {
            get {
                return ResourceManager.GetString("CreatedTokenAlias", resourceCulture);
            }
        }
        
        public static string CreatedTokenAliasHint {
            get {
                return ResourceManager.GetString("CreatedTokenAliasHint", resourceCulture);
            }
        }
        
        public static string CreateString {
            get {
                return ResourceManager.GetString("CreateString", resourceCulture);
            }
        }
        
        public static string CurrentUserTokenHint {
            get {
                return ResourceManager.GetString("CurrentUserTokenHint", resourceCulture);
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
        
        public static string DateIsInThePast {
            get {
                return ResourceManager.GetString("DateIsInThePast", resourceCulture);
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
        
        public static string DateRangeFuture {
            get {
                return ResourceManager.GetString("DateRangeFuture", resourceCulture);
            }
        }
        
        public static string DateRangeLongAgo {
            get {
                return ResourceManager.GetString("DateRangeLongAgo", resourceCulture);
            }
        }
        
        public static string DateRangeNextMonth {
            get {
                return ResourceManager.GetString("DateRangeNextMonth", resourceCulture);
            }
        }
        
        public static string DateRangeNextWeek {
            get {
                return ResourceManager.GetString("DateRangeNextWeek", resourceCulture);
            }
        }
        
        public static string DateRangeTomorrow {
            get {
                return ResourceManager.GetString("DateRangeTomorrow", resourceCulture);
            }
        }
        
        public static string DateString {
            get {
                return ResourceManager.GetString("DateString", resourceCulture);
            }
        }
        
        public static string DateTextArgumentTokenError {
            get {
                return ResourceManager.GetString("DateTextArgumentTokenError", resourceCulture);
            }
        }
        
        public static string DateTimeStringExpected {
            get {
                return ResourceManager.GetString("DateTimeStringExpected", resourceCulture);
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
        
        public static string DeleteChangesString {
            get {
                return ResourceManager.GetString("DeleteChangesString", resourceCulture);
            }
        }
        
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        public static string DeletedByArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("DeletedByArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string DeletedByCommaTokenHint {
            get {
                return ResourceManager.GetString("DeletedByCommaTokenHint", resourceCulture);
            }
        }
        
        public static string DeletedByTokenAlias {
            get {
                return ResourceManager.GetString("DeletedByTokenAlias", resourceCulture);
            }
        }
        
        public static string DeletedByTokenAliasHint {
            get {
                return ResourceManager.GetString("DeletedByTokenAliasHint", resourceCulture);
            }
        }
        
        public static string DeletedTokenAlias {
            get {
                return ResourceManager.GetString("DeletedTokenAlias", resourceCulture);
            }
        }
        
        public static string DeletedTokenAliasHint {
            get {
                return ResourceManager.GetString("DeletedTokenAliasHint", resourceCulture);
            }
        }
        
        public static string DeleteString {
            get {
                return ResourceManager.GetString("DeleteString", resourceCulture);
            }
        }
        
        public static string DiagnosticMessage {
            get {
                return ResourceManager.GetString("DiagnosticMessage", resourceCulture);
            }
        }
        
        public static string DiscardСhanges {
            get {
                return ResourceManager.GetString("DiscardСhanges", resourceCulture);
            }
        }
        
        public static string Documents {
            get {
                return ResourceManager.GetString("Documents", resourceCulture);
            }
        }
        
        public static string DoubleStringExpected {
            get {
                return ResourceManager.GetString("DoubleStringExpected", resourceCulture);
            }
        }
        
        public static string DragAndDropHint {
            get {
                return ResourceManager.GetString("DragAndDropHint", resourceCulture);
            }
        }
        
        public static string DuplicatePrintRuleString {
            get {
                return ResourceManager.GetString("DuplicatePrintRuleString", resourceCulture);
            }
        }
        
        public static string ElementFormatString {
            get {
                return ResourceManager.GetString("ElementFormatString", resourceCulture);
            }
        }
        
        public static string EmptyDocAdded {
            get {
                return ResourceManager.GetString("EmptyDocAdded", resourceCulture);
            }
        }
        
        public static string EndSearchPhraseTokenHint {
            get {
                return ResourceManager.GetString("EndSearchPhraseTokenHint", resourceCulture);
            }
        }
        
        public static string ErrorDialogTitleFormatString {
            get {
                return ResourceManager.GetString("ErrorDialogTitleFormatString", resourceCulture);
            }
        }
        
        public static string Errors {
            get {
                return ResourceManager.GetString("Errors", resourceCulture);
            }
        }
        
        public static string ExampleFormatString {
            get {
                return ResourceManager.GetString("ExampleFormatString", resourceCulture);
            }
        }
        
        public static string ExceptionDialogTitleFormatString {
            get {
                return ResourceManager.GetString("ExceptionDialogTitleFormatString", resourceCulture);
            }
        }
        
        public static string ExitCommandCaption {
            get {
                return ResourceManager.GetString("ExitCommandCaption", resourceCulture);
            }
        }
        
        public static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        
        public static string ExpressionExpectedSymbols {
            get {
                return ResourceManager.GetString("ExpressionExpectedSymbols", resourceCulture);
            }
        }
        
        public static string ExpressionGeneralError {
            get {
                return ResourceManager.GetString("ExpressionGeneralError", resourceCulture);
            }
        }
        
        public static string ExtensionExceptionMessage {
            get {
                return ResourceManager.GetString("ExtensionExceptionMessage", resourceCulture);
            }
        }
        
        public static string ExtensionUnloadedMessage {
            get {
                return ResourceManager.GetString("ExtensionUnloadedMessage", resourceCulture);
            }
        }
        
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        public static string FileTypeArgumentCommaHint {
            get {
                return ResourceManager.GetString("FileTypeArgumentCommaHint", resourceCulture);
            }
        }
        
        public static string FileTypeArgumentEndHint {
            get {
                return ResourceManager.GetString("FileTypeArgumentEndHint", resourceCulture);
            }
        }
        
        public static string FileTypePdfTokenAlias {
            get {
                return ResourceManager.GetString("FileTypePdfTokenAlias", resourceCulture);
            }
        }
        
        public static string FileTypePfgTokenHint {
            get {
                return ResourceManager.GetString("FileTypePfgTokenHint", resourceCulture);
            }
        }
        
        public static string FileTypeTokenAlias {
            get {
                return ResourceManager.GetString("FileTypeTokenAlias", resourceCulture);
            }
        }
        
        public static string FileTypeTokenHint {
            get {
                return ResourceManager.GetString("FileTypeTokenHint", resourceCulture);
            }
        }
        
        public static string FileTypeXpsTokanHint {
            get {
                return ResourceManager.GetString("FileTypeXpsTokanHint", resourceCulture);
            }
        }
        
        public static string FileTypeXpsTokenAlias {
            get {
                return ResourceManager.GetString("FileTypeXpsTokenAlias", resourceCulture);
            }
        }
        
        public static string FilterHintMessage {
            get {
                return ResourceManager.GetString("FilterHintMessage", resourceCulture);
            }
        }
        
        public static string FinalDocument {
            get {
                return ResourceManager.GetString("FinalDocument", resourceCulture);
            }
        }
        
        public static string FindElementString {
            get {
                return ResourceManager.GetString("FindElementString", resourceCulture);
            }
        }
        
        public static string FindHelpFileError {
            get {
                return ResourceManager.GetString("FindHelpFileError", resourceCulture);
            }
        }
        
        public static string FindHelpFileProcess {
            get {
                return ResourceManager.GetString("FindHelpFileProcess", resourceCulture);
            }
        }
        
        public static string FindHelpFileSolution {
            get {
                return ResourceManager.GetString("FindHelpFileSolution", resourceCulture);
            }
        }
        
        public static string FolderMustExist {
            get {
                return ResourceManager.GetString("FolderMustExist", resourceCulture);
            }
        }
        
        public static string FontSize {
            get {
                return ResourceManager.GetString("FontSize", resourceCulture);
            }
        }
        
        public static string GeneralSettingsCaption {
            get {
                return ResourceManager.GetString("GeneralSettingsCaption", resourceCulture);
            }
        }
        
        public static string GeneralSettingsCommandCaption {
            get {
                return ResourceManager.GetString("GeneralSettingsCommandCaption", resourceCulture);
            }
        }
        
        public static string GenerateDocument {
            get {
                return ResourceManager.GetString("GenerateDocument", resourceCulture);
            }
        }
        
        public static string GenerateDocumentHint {
            get {
                return ResourceManager.GetString("GenerateDocumentHint", resourceCulture);
            }
        }
        
        public static string Gigabytes {
            get {
                return ResourceManager.GetString("Gigabytes", resourceCulture);
            }
        }
        
        public static string GroupsNodeTitle {
            get {
                return ResourceManager.GetString("GroupsNodeTitle", resourceCulture);
            }
        }
        
        public static string HelpCommandCaption {
            get {
                return ResourceManager.GetString("HelpCommandCaption", resourceCulture);
            }
        }
        
        public static string HideProxySettings {
            get {
                return ResourceManager.GetString("HideProxySettings", resourceCulture);
            }
        }
        
        public static string HideVersions {
            get {
                return ResourceManager.GetString("HideVersions", resourceCulture);
            }
        }
        
        public static string HorizontalOffset {
            get {
                return ResourceManager.GetString("HorizontalOffset", resourceCulture);
            }
        }
        
        public static string HorizontalOffsetInMm {
            get {
                return ResourceManager.GetString("HorizontalOffsetInMm", resourceCulture);
            }
        }
        
        public static string IdArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("IdArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string IdTokenAlias {
            get {
                return ResourceManager.GetString("IdTokenAlias", resourceCulture);
            }
        }
        
        public static string IdTokenAliasHint {
            get {
                return ResourceManager.GetString("IdTokenAliasHint", resourceCulture);
            }
        }
        
        public static string InactiveString {
            get {
                return ResourceManager.GetString("InactiveString", resourceCulture);
            }
        }
        
        public static string IncorrectNumeratorDescription {
            get {
                return ResourceManager.GetString("IncorrectNumeratorDescription", resourceCulture);
            }
        }
        
        public static string InitializingExtensionsText {
            get {
                return ResourceManager.GetString("InitializingExtensionsText", resourceCulture);
            }
        }
        
        public static string InitializingExtensionText {
            get {
                return ResourceManager.GetString("InitializingExtensionText", resourceCulture);
            }
        }
        
        public static string InitializingLocalDataText {
            get {
                return ResourceManager.GetString("InitializingLocalDataText", resourceCulture);
            }
        }
        
        public static string InitializingPanelText {
            get {
                return ResourceManager.GetString("InitializingPanelText", resourceCulture);
            }
        }
        
        public static string InitializingTabsText {
            get {
                return ResourceManager.GetString("InitializingTabsText", resourceCulture);
            }
        }
        
        public static string IntegerRangeValidationErrorMessage {
            get {
                return ResourceManager.GetString("IntegerRangeValidationErrorMessage", resourceCulture);
            }
        }
        
        public static string IntegerStringExpceted {
            get {
                return ResourceManager.GetString("IntegerStringExpceted", resourceCulture);
            }
        }
        
        public static string InvalidaDateFormat {
            get {
                return ResourceManager.GetString("InvalidaDateFormat", resourceCulture);
            }
        }
        
        public static string InvalidNumberFormatString {
            get {
                return ResourceManager.GetString("InvalidNumberFormatString", resourceCulture);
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
        
        public static string JediThemeName {
            get {
                return ResourceManager.GetString("JediThemeName", resourceCulture);
            }
        }
        
        public static string Kilobytes {
            get {
                return ResourceManager.GetString("Kilobytes", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string lbAccount {
            get {
                return ResourceManager.GetString("lbAccount", resourceCulture);
            }
        }
        
        public static string LevelArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("LevelArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string LevelTokenAlias {
            get {
                return ResourceManager.GetString("LevelTokenAlias", resourceCulture);
            }
        }
        
        public static string LevelTokenHint {
            get {
                return ResourceManager.GetString("LevelTokenHint", resourceCulture);
            }
        }
        
        public static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        public static string lnkCheck {
            get {
                return ResourceManager.GetString("lnkCheck", resourceCulture);
            }
        }
        
        public static string lnkNoSettings {
            get {
                return ResourceManager.GetString("lnkNoSettings", resourceCulture);
            }
        }
        
        public static string lnkReconnect {
            get {
                return ResourceManager.GetString("lnkReconnect", resourceCulture);
            }
        }
        
        public static string lnkReconnectSettings {
            get {
                return ResourceManager.GetString("lnkReconnectSettings", resourceCulture);
            }
        }
        
        public static string LoadExceptionExtensionDialogTitle {
            get {
                return ResourceManager.GetString("LoadExceptionExtensionDialogTitle", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string MaximizeString {
            get {
                return ResourceManager.GetString("MaximizeString", resourceCulture);
            }
        }
        
        public static string Megabytes {
            get {
                return ResourceManager.GetString("Megabytes", resourceCulture);
            }
        }
        
        public static string ModifyString {
            get {
                return ResourceManager.GetString("ModifyString", resourceCulture);
            }
        }
        
        public static string MustNotHint {
            get {
                return ResourceManager.GetString("MustNotHint", resourceCulture);
            }
        }
        
        public static string NewString {
            get {
                return ResourceManager.GetString("NewString", resourceCulture);
            }
        }
        
        public static string NoCommandsToDisplay {
            get {
                return ResourceManager.GetString("NoCommandsToDisplay", resourceCulture);
            }
        }
        
        public static string NoDataToDisplay {
            get {
                return ResourceManager.GetString("NoDataToDisplay", resourceCulture);
            }
        }
        
        public static string NoFiltrationTokenAlias {
            get {
                return ResourceManager.GetString("NoFiltrationTokenAlias", resourceCulture);
            }
        }
        
        public static string NoFiltrationTokenHint {
            get {
                return ResourceManager.GetString("NoFiltrationTokenHint", resourceCulture);
            }
        }
        
        public static string NonworkingDay {
            get {
                return ResourceManager.GetString("NonworkingDay", resourceCulture);
            }
        }
        
        public static string NoSigningCertificateMessage0 {
            get {
                return ResourceManager.GetString("NoSigningCertificateMessage0", resourceCulture);
            }
        }
        
        public static string NoSigningCertificateMessage1 {
            get {
                return ResourceManager.GetString("NoSigningCertificateMessage1", resourceCulture);
            }
        }
        
        public static string NoString {
            get {
                return ResourceManager.GetString("NoString", resourceCulture);
            }
        }
        
        public static string NotAssignedToPositionString {
            get {
                return ResourceManager.GetString("NotAssignedToPositionString", resourceCulture);
            }
        }
        
        public static string NotSet {
            get {
                return ResourceManager.GetString("NotSet", resourceCulture);
            }
        }
        
        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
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
        
        public static string NumberAttributeValueHint {
            get {
                return ResourceManager.GetString("NumberAttributeValueHint", resourceCulture);
            }
        }
        
        public static string NumberingSettings {
            get {
                return ResourceManager.GetString("NumberingSettings", resourceCulture);
            }
        }
        
        public static string NumberLessThenOne {
            get {
                return ResourceManager.GetString("NumberLessThenOne", resourceCulture);
            }
        }
        
        public static string OkString {
            get {
                return ResourceManager.GetString("OkString", resourceCulture);
            }
        }
        
        public static string OpenString {
            get {
                return ResourceManager.GetString("OpenString", resourceCulture);
            }
        }
        
        public static string OrganizationAddress {
            get {
                return ResourceManager.GetString("OrganizationAddress", resourceCulture);
            }
        }
        
        public static string OrganizationAddressTrial {
            get {
                return ResourceManager.GetString("OrganizationAddressTrial", resourceCulture);
            }
        }
        
        public static string OrgUnitArgumentTokenError {
            get {
                return ResourceManager.GetString("OrgUnitArgumentTokenError", resourceCulture);
            }
        }
        
        public static string OrgUnitMeTokenAlias {
            get {
                return ResourceManager.GetString("OrgUnitMeTokenAlias", resourceCulture);
            }
        }
        
        public static string OrgUnitMyMainPositionTokenAlias {
            get {
                return ResourceManager.GetString("OrgUnitMyMainPositionTokenAlias", resourceCulture);
            }
        }
        
        public static string OrgUnitMyMainPositionTokenHint {
            get {
                return ResourceManager.GetString("OrgUnitMyMainPositionTokenHint", resourceCulture);
            }
        }
        
        public static string PasswordString {
            get {
                return ResourceManager.GetString("PasswordString", resourceCulture);
            }
        }
        
        public static string PermanentViceString {
            get {
                return ResourceManager.GetString("PermanentViceString", resourceCulture);
            }
        }
        
        public static string PermanentViseStringFormat {
            get {
                return ResourceManager.GetString("PermanentViseStringFormat", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string ProxyAuthorization {
            get {
                return ResourceManager.GetString("ProxyAuthorization", resourceCulture);
            }
        }
        
        public static string ProxySettings {
            get {
                return ResourceManager.GetString("ProxySettings", resourceCulture);
            }
        }
        
        public static string PublicTitle {
            get {
                return ResourceManager.GetString("PublicTitle", resourceCulture);
            }
        }
        
        public static string QuestionMarkTokenHint {
            get {
                return ResourceManager.GetString("QuestionMarkTokenHint", resourceCulture);
            }
        }
        
        public static string QuestionMarkTooltip {
            get {
                return ResourceManager.GetString("QuestionMarkTooltip", resourceCulture);
            }
        }
        
        public static string RecycleBin {
            get {
                return ResourceManager.GetString("RecycleBin", resourceCulture);
            }
        }
        
        public static string RefreshString {
            get {
                return ResourceManager.GetString("RefreshString", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveHintString {
            get {
                return ResourceManager.GetString("RemoveHintString", resourceCulture);
            }
        }
        
        public static string RemoveString {
            get {
                return ResourceManager.GetString("RemoveString", resourceCulture);
            }
        }
        
        public static string RenderingError {
            get {
                return ResourceManager.GetString("RenderingError", resourceCulture);
            }
        }
        
        public static string RestartRequired {
            get {
                return ResourceManager.GetString("RestartRequired", resourceCulture);
            }
        }
        
        public static string RestoreString {
            get {
                return ResourceManager.GetString("RestoreString", resourceCulture);
            }
        }
        
        public static string RotateLeft {
            get {
                return ResourceManager.GetString("RotateLeft", resourceCulture);
            }
        }
        
        public static string RotateRight {
            get {
                return ResourceManager.GetString("RotateRight", resourceCulture);
            }
        }
        
        public static string RunString {
            get {
                return ResourceManager.GetString("RunString", resourceCulture);
            }
        }
        
        public static string SaveChanges {
            get {
                return ResourceManager.GetString("SaveChanges", resourceCulture);
            }
        }
        
        public static string SaveChangesQuestion {
            get {
                return ResourceManager.GetString("SaveChangesQuestion", resourceCulture);
            }
        }
        
        public static string SaveString {
            get {
                return ResourceManager.GetString("SaveString", resourceCulture);
            }
        }
        
        public static string SaveToDisk {
            get {
                return ResourceManager.GetString("SaveToDisk", resourceCulture);
            }
        }
        
        public static string SaveToProjectExplorer {
            get {
                return ResourceManager.GetString("SaveToProjectExplorer", resourceCulture);
            }
        }
        
        public static string SearchContextDatabase {
            get {
                return ResourceManager.GetString("SearchContextDatabase", resourceCulture);
            }
        }
        
        public static string SearchContextDefaultHint {
            get {
                return ResourceManager.GetString("SearchContextDefaultHint", resourceCulture);
            }
        }
        
        public static string SearchContextFolder {
            get {
                return ResourceManager.GetString("SearchContextFolder", resourceCulture);
            }
        }
        
        public static string SearchContextTokenAlias {
            get {
                return ResourceManager.GetString("SearchContextTokenAlias", resourceCulture);
            }
        }
        
        public static string SearchContextTokenHint {
            get {
                return ResourceManager.GetString("SearchContextTokenHint", resourceCulture);
            }
        }
        
        public static string SearchHintMessage {
            get {
                return ResourceManager.GetString("SearchHintMessage", resourceCulture);
            }
        }
        
        public static string SearchModeAttributesTokenAlias {
            get {
                return ResourceManager.GetString("SearchModeAttributesTokenAlias", resourceCulture);
            }
        }
        
        public static string SearchModeAttributesTokenHint {
            get {
                return ResourceManager.GetString("SearchModeAttributesTokenHint", resourceCulture);
            }
        }
        
        public static string SearchModeFilesAndAttributesTokenAlias {
            get {
                return ResourceManager.GetString("SearchModeFilesAndAttributesTokenAlias", resourceCulture);
            }
        }
        
        public static string SearchModeFilesAndAttributesTokenHint {
            get {
                return ResourceManager.GetString("SearchModeFilesAndAttributesTokenHint", resourceCulture);
            }
        }
        
        public static string SearchModeFilesTokenAlias {
            get {
                return ResourceManager.GetString("SearchModeFilesTokenAlias", resourceCulture);
            }
        }
        
        public static string SearchModeFilesTokenHint {
            get {
                return ResourceManager.GetString("SearchModeFilesTokenHint", resourceCulture);
            }
        }
        
        public static string SearchModeTokenAlias {
            get {
                return ResourceManager.GetString("SearchModeTokenAlias", resourceCulture);
            }
        }
        
        public static string SearchModeTokenHint {
            get {
                return ResourceManager.GetString("SearchModeTokenHint", resourceCulture);
            }
        }
        
        public static string SearchPhraseCantStartWithSpecialSymbols {
            get {
                return ResourceManager.GetString("SearchPhraseCantStartWithSpecialSymbols", resourceCulture);
            }
        }
        
        public static string SearchRequestString {
            get {
                return ResourceManager.GetString("SearchRequestString", resourceCulture);
            }
        }
        
        public static string SecretTitle {
            get {
                return ResourceManager.GetString("SecretTitle", resourceCulture);
            }
        }
        
        public static string SelectAllString {
            get {
                return ResourceManager.GetString("SelectAllString", resourceCulture);
            }
        }
        
        public static string SelectedItemsStringFormat {
            get {
                return ResourceManager.GetString("SelectedItemsStringFormat", resourceCulture);
            }
        }
        
        public static string SelectionNone {
            get {
                return ResourceManager.GetString("SelectionNone", resourceCulture);
            }
        }
        
        public static string SelectString {
            get {
                return ResourceManager.GetString("SelectString", resourceCulture);
            }
        }
        
        public static string SelectStringWithDots {
            get {
                return ResourceManager.GetString("SelectStringWithDots", resourceCulture);
            }
        }
        
        public static string ServerErrorDialogFormatString {
            get {
                return ResourceManager.GetString("ServerErrorDialogFormatString", resourceCulture);
            }
        }
        
        public static string SetActualSize {
            get {
                return ResourceManager.GetString("SetActualSize", resourceCulture);
            }
        }
        
        public static string SettingsCommandCaption {
            get {
                return ResourceManager.GetString("SettingsCommandCaption", resourceCulture);
            }
        }
        
        public static string SettingsString {
            get {
                return ResourceManager.GetString("SettingsString", resourceCulture);
            }
        }
        
        public static string Severity {
            get {
                return ResourceManager.GetString("Severity", resourceCulture);
            }
        }
        
        public static string SeverityError {
            get {
                return ResourceManager.GetString("SeverityError", resourceCulture);
            }
        }
        
        public static string SeverityInfo {
            get {
                return ResourceManager.GetString("SeverityInfo", resourceCulture);
            }
        }
        
        public static string SeverityWarning {
            get {
                return ResourceManager.GetString("SeverityWarning", resourceCulture);
            }
        }
        
        public static string ShowDeletedString {
            get {
                return ResourceManager.GetString("ShowDeletedString", resourceCulture);
            }
        }
        
        public static string ShowVersions {
            get {
                return ResourceManager.GetString("ShowVersions", resourceCulture);
            }
        }
        
        public static string SignatureArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("SignatureArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string SignatureArgumentTokenError {
            get {
                return ResourceManager.GetString("SignatureArgumentTokenError", resourceCulture);
            }
        }
        
        public static string SignatureAwaitingTokenAlias {
            get {
                return ResourceManager.GetString("SignatureAwaitingTokenAlias", resourceCulture);
            }
        }
        
        public static string SignatureCommaTokenHint {
            get {
                return ResourceManager.GetString("SignatureCommaTokenHint", resourceCulture);
            }
        }
        
        public static string SignatureImport {
            get {
                return ResourceManager.GetString("SignatureImport", resourceCulture);
            }
        }
        
        public static string SignatureRequestsChanged {
            get {
                return ResourceManager.GetString("SignatureRequestsChanged", resourceCulture);
            }
        }
        
        public static string SignatureTokenAliasHint {
            get {
                return ResourceManager.GetString("SignatureTokenAliasHint", resourceCulture);
            }
        }
        
        public static string SignedTokenAlias {
            get {
                return ResourceManager.GetString("SignedTokenAlias", resourceCulture);
            }
        }
        
        public static string SigningExceptionContext {
            get {
                return ResourceManager.GetString("SigningExceptionContext", resourceCulture);
            }
        }
        
        public static string SignString {
            get {
                return ResourceManager.GetString("SignString", resourceCulture);
            }
        }
        
        public static string SithThemeName {
            get {
                return ResourceManager.GetString("SithThemeName", resourceCulture);
            }
        }
        
        public static string SizeString {
            get {
                return ResourceManager.GetString("SizeString", resourceCulture);
            }
        }
        
        public static string SkipThisStepString {
            get {
                return ResourceManager.GetString("SkipThisStepString", resourceCulture);
            }
        }
        
        public static string SnapshotArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("SnapshotArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string SnapshotCommaTokenHint {
            get {
                return ResourceManager.GetString("SnapshotCommaTokenHint", resourceCulture);
            }
        }
        
        public static string SnapshotCreatedTokenAlias {
            get {
                return ResourceManager.GetString("SnapshotCreatedTokenAlias", resourceCulture);
            }
        }
        
        public static string SnapshotCreatedTokenAliasHint {
            get {
                return ResourceManager.GetString("SnapshotCreatedTokenAliasHint", resourceCulture);
            }
        }
        
        public static string SnapshotReasonAlias {
            get {
                return ResourceManager.GetString("SnapshotReasonAlias", resourceCulture);
            }
        }
        
        public static string SnapshotReasonAliasHint {
            get {
                return ResourceManager.GetString("SnapshotReasonAliasHint", resourceCulture);
            }
        }
        
        public static string SortAscendingTokenHint {
            get {
                return ResourceManager.GetString("SortAscendingTokenHint", resourceCulture);
            }
        }
        
        public static string SortBy {
            get {
                return ResourceManager.GetString("SortBy", resourceCulture);
            }
        }
        
        public static string SortByAttributeTokenAlias {
            get {
                return ResourceManager.GetString("SortByAttributeTokenAlias", resourceCulture);
            }
        }
        
        public static string SortByAttributeTokenHint {
            get {
                return ResourceManager.GetString("SortByAttributeTokenHint", resourceCulture);
            }
        }
        
        public static string SortByCommaTokenHint {
            get {
                return ResourceManager.GetString("SortByCommaTokenHint", resourceCulture);
            }
        }
        
        public static string SortByCreatedDateAlias {
            get {
                return ResourceManager.GetString("SortByCreatedDateAlias", resourceCulture);
            }
        }
        
        public static string SortByDeletedDateAlias {
            get {
                return ResourceManager.GetString("SortByDeletedDateAlias", resourceCulture);
            }
        }
        
        public static string SortByEndTokenHint {
            get {
                return ResourceManager.GetString("SortByEndTokenHint", resourceCulture);
            }
        }
        
        public static string SortByModifiedDateAlias {
            get {
                return ResourceManager.GetString("SortByModifiedDateAlias", resourceCulture);
            }
        }
        
        public static string SortByTokenAlias {
            get {
                return ResourceManager.GetString("SortByTokenAlias", resourceCulture);
            }
        }
        
        public static string SortByTokenAliasHint {
            get {
                return ResourceManager.GetString("SortByTokenAliasHint", resourceCulture);
            }
        }
        
        public static string SortDescendingTokenHint {
            get {
                return ResourceManager.GetString("SortDescendingTokenHint", resourceCulture);
            }
        }
        
        public static string StarTokenHint {
            get {
                return ResourceManager.GetString("StarTokenHint", resourceCulture);
            }
        }
        
        public static string StarTokenTooltip {
            get {
                return ResourceManager.GetString("StarTokenTooltip", resourceCulture);
            }
        }
        
        public static string StartSearchPhraseTokenHint {
            get {
                return ResourceManager.GetString("StartSearchPhraseTokenHint", resourceCulture);
            }
        }
        
        public static string StateArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("StateArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string StateArgumentTokenError {
            get {
                return ResourceManager.GetString("StateArgumentTokenError", resourceCulture);
            }
        }
        
        public static string StateCommaTokenHint {
            get {
                return ResourceManager.GetString("StateCommaTokenHint", resourceCulture);
            }
        }
        
        public static string StatePresetFrozen {
            get {
                return ResourceManager.GetString("StatePresetFrozen", resourceCulture);
            }
        }
        
        public static string StatePresetInRecycleBin {
            get {
                return ResourceManager.GetString("StatePresetInRecycleBin", resourceCulture);
            }
        }
        
        public static string StatePresetNone {
            get {
                return ResourceManager.GetString("StatePresetNone", resourceCulture);
            }
        }
        
        public static string StateTokenAlias {
            get {
                return ResourceManager.GetString("StateTokenAlias", resourceCulture);
            }
        }
        
        public static string StateTokenAliasHint {
            get {
                return ResourceManager.GetString("StateTokenAliasHint", resourceCulture);
            }
        }
        
        public static string strConnecting {
            get {
                return ResourceManager.GetString("strConnecting", resourceCulture);
            }
        }
        
        public static string StringCanNotBeEmpty {
            get {
                return ResourceManager.GetString("StringCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string StringCanNotContainSymbolsFormatString {
            get {
                return ResourceManager.GetString("StringCanNotContainSymbolsFormatString", resourceCulture);
            }
        }
        
        public static string StringCanNotContainWhitespace {
            get {
                return ResourceManager.GetString("StringCanNotContainWhitespace", resourceCulture);
            }
        }
        
        public static string StringContainsIncorrectSymbols {
            get {
                return ResourceManager.GetString("StringContainsIncorrectSymbols", resourceCulture);
            }
        }
        
        public static string StringIsNotInCorrectFormat {
            get {
                return ResourceManager.GetString("StringIsNotInCorrectFormat", resourceCulture);
            }
        }
        
        public static string SubmitChanges {
            get {
                return ResourceManager.GetString("SubmitChanges", resourceCulture);
            }
        }
        
        public static string SupportProgramFormat {
            get {
                return ResourceManager.GetString("SupportProgramFormat", resourceCulture);
            }
        }
        
        public static string TaskAuditorArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TaskAuditorArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TaskAuditorArgumentTokenError {
            get {
                return ResourceManager.GetString("TaskAuditorArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TaskAuditorCommaTokenHint {
            get {
                return ResourceManager.GetString("TaskAuditorCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TaskAuditorTokenAlias {
            get {
                return ResourceManager.GetString("TaskAuditorTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskAuditorTokenAliasHint {
            get {
                return ResourceManager.GetString("TaskAuditorTokenAliasHint", resourceCulture);
            }
        }
        
        public static string TaskCompletedAliasHint {
            get {
                return ResourceManager.GetString("TaskCompletedAliasHint", resourceCulture);
            }
        }
        
        public static string TaskCompletedTokenAlias {
            get {
                return ResourceManager.GetString("TaskCompletedTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskDeadlineAliasHint {
            get {
                return ResourceManager.GetString("TaskDeadlineAliasHint", resourceCulture);
            }
        }
        
        public static string TaskDeadlineTokenAlias {
            get {
                return ResourceManager.GetString("TaskDeadlineTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskExecutorArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TaskExecutorArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TaskExecutorArgumentTokenError {
            get {
                return ResourceManager.GetString("TaskExecutorArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TaskExecutorCommaTokenHint {
            get {
                return ResourceManager.GetString("TaskExecutorCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TaskExecutorTokenAlias {
            get {
                return ResourceManager.GetString("TaskExecutorTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskExecutorTokenAliasHint {
            get {
                return ResourceManager.GetString("TaskExecutorTokenAliasHint", resourceCulture);
            }
        }
        
        public static string TaskInitiatorArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TaskInitiatorArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TaskInitiatorArgumentTokenError {
            get {
                return ResourceManager.GetString("TaskInitiatorArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TaskInitiatorCommaTokenHint {
            get {
                return ResourceManager.GetString("TaskInitiatorCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TaskInitiatorTokenAlias {
            get {
                return ResourceManager.GetString("TaskInitiatorTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskInitiatorTokenAliasHint {
            get {
                return ResourceManager.GetString("TaskInitiatorTokenAliasHint", resourceCulture);
            }
        }
        
        public static string TaskIssuedAliasHint {
            get {
                return ResourceManager.GetString("TaskIssuedAliasHint", resourceCulture);
            }
        }
        
        public static string TaskIssuedTokenAlias {
            get {
                return ResourceManager.GetString("TaskIssuedTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskKindAliasHint {
            get {
                return ResourceManager.GetString("TaskKindAliasHint", resourceCulture);
            }
        }
        
        public static string TaskKindArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TaskKindArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TaskKindArgumentTokenError {
            get {
                return ResourceManager.GetString("TaskKindArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TaskKindCommaTokenHint {
            get {
                return ResourceManager.GetString("TaskKindCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TaskKindTokenAlias {
            get {
                return ResourceManager.GetString("TaskKindTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskStartedAliasHint {
            get {
                return ResourceManager.GetString("TaskStartedAliasHint", resourceCulture);
            }
        }
        
        public static string TaskStartedTokenAlias {
            get {
                return ResourceManager.GetString("TaskStartedTokenAlias", resourceCulture);
            }
        }
        
        public static string TaskStateAliasHint {
            get {
                return ResourceManager.GetString("TaskStateAliasHint", resourceCulture);
            }
        }
        
        public static string TaskStateArgumentEndTokenHint {
            get {
                return ResourceManager.GetString("TaskStateArgumentEndTokenHint", resourceCulture);
            }
        }
        
        public static string TaskStateArgumentTokenError {
            get {
                return ResourceManager.GetString("TaskStateArgumentTokenError", resourceCulture);
            }
        }
        
        public static string TaskStateCommaTokenHint {
            get {
                return ResourceManager.GetString("TaskStateCommaTokenHint", resourceCulture);
            }
        }
        
        public static string TaskStateTokenAlias {
            get {
                return ResourceManager.GetString("TaskStateTokenAlias", resourceCulture);
            }
        }
        
        public static string ThemeNameCaption {
            get {
                return ResourceManager.GetString("ThemeNameCaption", resourceCulture);
            }
        }
        
        public static string TurnFilterOff {
            get {
                return ResourceManager.GetString("TurnFilterOff", resourceCulture);
            }
        }
        
        public static string TurnFilterOn {
            get {
                return ResourceManager.GetString("TurnFilterOn", resourceCulture);
            }
        }
        
        public static string txtNoSettings0 {
            get {
                return ResourceManager.GetString("txtNoSettings0", resourceCulture);
            }
        }
        
        public static string txtNoSettings1 {
            get {
                return ResourceManager.GetString("txtNoSettings1", resourceCulture);
            }
        }
        
        public static string txtReconnect0 {
            get {
                return ResourceManager.GetString("txtReconnect0", resourceCulture);
            }
        }
        
        public static string txtReconnect1 {
            get {
                return ResourceManager.GetString("txtReconnect1", resourceCulture);
            }
        }
        
        public static string txtReconnect2 {
            get {
                return ResourceManager.GetString("txtReconnect2", resourceCulture);
            }
        }
        
        public static string txtReconnect3 {
            get {
                return ResourceManager.GetString("txtReconnect3", resourceCulture);
            }
        }
        
        public static string txtReconnect4 {
            get {
                return ResourceManager.GetString("txtReconnect4", resourceCulture);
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
        
        public static string UncheckAll {
            get {
                return ResourceManager.GetString("UncheckAll", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UnselectAllString {
            get {
                return ResourceManager.GetString("UnselectAllString", resourceCulture);
            }
        }
        
        public static string updateServerSettingsDialog {
            get {
                return ResourceManager.GetString("updateServerSettingsDialog", resourceCulture);
            }
        }
        
        public static string UsernameExample {
            get {
                return ResourceManager.GetString("UsernameExample", resourceCulture);
            }
        }
        
        public static string UserNameString {
            get {
                return ResourceManager.GetString("UserNameString", resourceCulture);
            }
        }
        
        public static string UserObjectStates {
            get {
                return ResourceManager.GetString("UserObjectStates", resourceCulture);
            }
        }
        
        public static string UserState {
            get {
                return ResourceManager.GetString("UserState", resourceCulture);
            }
        }
        
        public static string UserStateTokenAlias {
            get {
                return ResourceManager.GetString("UserStateTokenAlias", resourceCulture);
            }
        }
        
        public static string UserStateTokenAliasHint {
            get {
                return ResourceManager.GetString("UserStateTokenAliasHint", resourceCulture);
            }
        }
        
        public static string UserStatus {
            get {
                return ResourceManager.GetString("UserStatus", resourceCulture);
            }
        }
        
        public static string ValidationErrors {
            get {
                return ResourceManager.GetString("ValidationErrors", resourceCulture);
            }
        }
        
        public static string ValidationSuccess {
            get {
                return ResourceManager.GetString("ValidationSuccess", resourceCulture);
            }
        }
        
        public static string VerificationString {
            get {
                return ResourceManager.GetString("VerificationString", resourceCulture);
            }
        }
        
        public static string VersionString {
            get {
                return ResourceManager.GetString("VersionString", resourceCulture);
            }
        }
        
        public static string VerticalOffset {
            get {
                return ResourceManager.GetString("VerticalOffset", resourceCulture);
            }
        }
        
        public static string VerticalOffsetInMm {
            get {
                return ResourceManager.GetString("VerticalOffsetInMm", resourceCulture);
            }
        }
        
        public static string WhiteSpaceErrorTooltip {
            get {
                return ResourceManager.GetString("WhiteSpaceErrorTooltip", resourceCulture);
            }
        }
        
        public static string WhitespaceTokenHint {
            get {
                return ResourceManager.GetString("WhitespaceTokenHint", resourceCulture);
            }
        }
        
        public static string WrongFormatOrRange {
            get {
                return ResourceManager.GetString("WrongFormatOrRange", resourceCulture);
            }
        }
        
        public static string WrongInputStringFormatString {
            get {
                return ResourceManager.GetString("WrongInputStringFormatString", resourceCulture);
            }
        }
        
        public static string YesString {
            get {
                return ResourceManager.GetString("YesString", resourceCulture);
            }
        }
        
        public static string ZoomIn {
            get {
                return ResourceManager.GetString("ZoomIn", resourceCulture);
            }
        }
        
        public static string ZoomOut {
            get {
                return ResourceManager.GetString("ZoomOut", resourceCulture);
            }
        }
    }
}
