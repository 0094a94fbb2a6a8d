namespace Welletec.Pilot.PDF2XPS.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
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
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletec.Pilot.PDF2XPS.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        /// <summary>
        ///   Looks up a localized string similar to О PDF2XPS.
        /// </summary>
        public static string AboutPDF2XPS {
            get {
                return ResourceManager.GetString("AboutPDF2XPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Отмена.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Документ был получен из доверенного источника, но ключ лицензии был изменен.
        ///Преобразование файлов не работает, так как используется неправильный ключ!.
        /// </summary>
        public static string CheatedLicenseHint {
            get {
                return ResourceManager.GetString("CheatedLicenseHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Закрыть.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Преобразование из PDF в XPS....
        /// </summary>
        public static string Converting {
            get {
                return ResourceManager.GetString("Converting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Используется для преобразования прикрепляемых файлов, в которых нет собственного способа просмотра (например, анимация, 3D или Microsoft Office). 
        ///Преобразование из других форматов будет представлять полученный макет (используя функционал Foxit PDF SDK) в форме файла формата XPS.
        ///Для текущей версии плагина учитывается возможность появления в файлах формата PDF прикрепляемой графики DWFx в полноэкранном режиме..
        /// </summary>
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DWFx Documents (*.dwfx).
        /// </summary>
        public static string DocumentsDWFx {
            get {
                return ResourceManager.GetString("DocumentsDWFx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF Documents (*.pdf).
        /// </summary>
        public static string DocumentsPDF {
            get {
                return ResourceManager.GetString("DocumentsPDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XPS Fixed Documents (*.xps).
        /// </summary>
        public static string DocumentsXPS {
            get {
                return ResourceManager.GetString("DocumentsXPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для преобразования данного типа файлов требуется временное использование лицензионного ключа Pilot-ICE, которое в данный момент используется другими пользователями.
        ///Попробуйте позднее..
        /// </summary>
        public static string ExceptionLicenseReleased {
            get {
                return ResourceManager.GetString("ExceptionLicenseReleased", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для преобразования данного типа файлов требуется временное использование лицензионного ключа Pilot-ICE. 
        ///{0}.
        /// </summary>
        public static string ExceptionStringFormat {
            get {
                return ResourceManager.GetString("ExceptionStringFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Аббревиатура PDF, DWF или DWFx в названии файла означает, что вложение будет заменено на XPS..
        /// </summary>
        public static string Images {
            get {
                return ResourceManager.GetString("Images", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Преобразование файлов PDF/DWF/DWFx.
        /// </summary>
        public static string IsEnabledMenuCaption {
            get {
                return ResourceManager.GetString("IsEnabledMenuCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не преобразовывать в XPS.
        /// </summary>
        public static string KeepPdf {
            get {
                return ResourceManager.GetString("KeepPdf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to получен.
        /// </summary>
        public static string LicenseStateCaptured {
            get {
                return ResourceManager.GetString("LicenseStateCaptured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to освобожден.
        /// </summary>
        public static string LicenseStateLicenseReleased {
            get {
                return ResourceManager.GetString("LicenseStateLicenseReleased", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to нет лицензии.
        /// </summary>
        public static string LicenseStateNoLicense {
            get {
                return ResourceManager.GetString("LicenseStateNoLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to офлайн.
        /// </summary>
        public static string LicenseStateOffline {
            get {
                return ResourceManager.GetString("LicenseStateOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Клиентский компьютер не входит в лицензию на использование данного функционала..
        /// </summary>
        public static string NoLicenseFileHint {
            get {
                return ResourceManager.GetString("NoLicenseFileHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Лицензия &quot;Pilot-MStation&quot; не установлена (отсутствует ключ).
        ///Для преобразования файлов установите лицензию &quot;Pilot-MStation&quot; или обратитесь к разработчику для восстановления ключа.
        /// </summary>
        public static string NoPluginLicenseHint {
            get {
                return ResourceManager.GetString("NoPluginLicenseHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Клиент Pilot работает в автономном (офлайн) режиме, на компьютере с лицензионным ключом Pilot-ICE отсутствует лицензия для работы с PDF/DWF/DWF(x) файлами!.
        /// </summary>
        public static string OfflineModeHint {
            get {
                return ResourceManager.GetString("OfflineModeHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Поиск по существующим документам.
        /// </summary>
        public static string OpenExistingDocument {
            get {
                return ResourceManager.GetString("OpenExistingDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to В пиковые часы для преобразования данного типа файлов время ожидания освобождения лицензионного ключа Pilot-ICE может увеличится.
        ///Попробуйте позднее..
        /// </summary>
        public static string OverflowLicenseHint {
            get {
                return ResourceManager.GetString("OverflowLicenseHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF2XPS.
        /// </summary>
        public static string PDF2XPS {
            get {
                return ResourceManager.GetString("PDF2XPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Освободить лицензионный ключ.
        /// </summary>
        public static string ReleaseLicense {
            get {
                return ResourceManager.GetString("ReleaseLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Поддерживаемые типы.
        /// </summary>
        public static string SupportedTypes {
            get {
                return ResourceManager.GetString("SupportedTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Получить лицензионный ключ.
        /// </summary>
        public static string TakeLicense {
            get {
                return ResourceManager.GetString("TakeLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF2XPS v. {0}.
        /// </summary>
        public static string VersionFormat {
            get {
                return ResourceManager.GetString("VersionFormat", resourceCulture);
            }
        }
    }
}
