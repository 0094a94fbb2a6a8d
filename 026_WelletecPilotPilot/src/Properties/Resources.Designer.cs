namespace Welletec.Pilot.Pilot.Properties {
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан при помощи StronglyTypedResourceBuilder
    // путем использования такого средства, как ResGen или Visual Studio.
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
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletec.Pilot.Pilot.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string CloseHint {
            get {
                return ResourceManager.GetString("CloseHint", resourceCulture);
            }
        }
        
        public static string MoreHint {
            get {
                return ResourceManager.GetString("MoreHint", resourceCulture);
            }
        }
        
        public static string WillExpireHintFormat {
            get {
                return ResourceManager.GetString("WillExpireHintFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оптимизация данных.
        /// </summary>
        public static string BuildReportItemCaption {
            get {
                return ResourceManager.GetString("BuildReportItemCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для работы механизма отчётов выполняется пересчет базы данных (эта операция проводится однократно, в дальнейшем все типовые изменения происходят автоматически в момент их внесения).
        /// </summary>
        public static string BuildReportItemHint {
            get {
                return ResourceManager.GetString("BuildReportItemHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите элемент..
        /// </summary>
        public static string ChooseElement {
            get {
                return ResourceManager.GetString("ChooseElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется очистка кэша. Обработано: {0} из {1} ...
        /// </summary>
        public static string ClearCacheProgressFormatString {
            get {
                return ResourceManager.GetString("ClearCacheProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрытие отчёта.
        /// </summary>
        public static string CloseReportConfirmationCaption {
            get {
                return ResourceManager.GetString("CloseReportConfirmationCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В отчет внесены изменения. Сохранить отчёт?.
        /// </summary>
        public static string CloseReportDesignerConfirmation {
            get {
                return ResourceManager.GetString("CloseReportDesignerConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить изменения в параметрах просмотра текущего отчёта?.
        /// </summary>
        public static string CloseReportPreviewConfirmation {
            get {
                return ResourceManager.GetString("CloseReportPreviewConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конструктор.
        /// </summary>
        public static string Designer {
            get {
                return ResourceManager.GetString("Designer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется загрузка файла {0}  ({1} из {2}) ...
        /// </summary>
        public static string DocumentDownloadProgressFormatString {
            get {
                return ResourceManager.GetString("DocumentDownloadProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется выгрузка файла {0}  ({1} из {2}) ...
        /// </summary>
        public static string DocumentUploadProgressFormatString {
            get {
                return ResourceManager.GetString("DocumentUploadProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Правка.
        /// </summary>
        public static string EditReportItemCaption {
            get {
                return ResourceManager.GetString("EditReportItemCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменяет текущий отчёт.
        /// </summary>
        public static string EditReportItemHing {
            get {
                return ResourceManager.GetString("EditReportItemHing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление отчетами.
        /// </summary>
        public static string ManagementReportRibbonPageGroup {
            get {
                return ResourceManager.GetString("ManagementReportRibbonPageGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервис.
        /// </summary>
        public static string MenuServiceHeader {
            get {
                return ResourceManager.GetString("MenuServiceHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется печать. Обработано: {0} из {1} ...
        /// </summary>
        public static string PrintProgressFormatString {
            get {
                return ResourceManager.GetString("PrintProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формирование отчета отменено.
        /// </summary>
        public static string ReportBuildingCancelled {
            get {
                return ResourceManager.GetString("ReportBuildingCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При создании отчета возникли ошибки выполнения.
        /// </summary>
        public static string ReportCreationError {
            get {
                return ResourceManager.GetString("ReportCreationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметр «{0}».
        /// </summary>
        public static string ReportParameter {
            get {
                return ResourceManager.GetString("ReportParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется формирование отчета ...
        /// </summary>
        public static string ReportProgressTitle {
            get {
                return ResourceManager.GetString("ReportProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется сохранение страницы {0} в растровое изображение ...
        /// </summary>
        public static string SaveAsImageProgressFormatString {
            get {
                return ResourceManager.GetString("SaveAsImageProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Просмотр.
        /// </summary>
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
    }
}
