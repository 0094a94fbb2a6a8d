namespace Welletec.Pilot.VisualElementsLicense.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletec.Pilot.VisualElementsLicense.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string CommercialTemporaryUsage {
            get {
                return ResourceManager.GetString("CommercialTemporaryUsage", resourceCulture);
            }
        }
        
        public static string CommercialUsage {
            get {
                return ResourceManager.GetString("CommercialUsage", resourceCulture);
            }
        }
        
        public static string connectionCount {
            get {
                return ResourceManager.GetString("connectionCount", resourceCulture);
            }
        }
        
        public static string lblOrganizationContacts {
            get {
                return ResourceManager.GetString("lblOrganizationContacts", resourceCulture);
            }
        }
        
        public static string lblOrganizationInn {
            get {
                return ResourceManager.GetString("lblOrganizationInn", resourceCulture);
            }
        }
        
        public static string lblOrganizationLegalAddress {
            get {
                return ResourceManager.GetString("lblOrganizationLegalAddress", resourceCulture);
            }
        }
        
        public static string lblOrganizationName {
            get {
                return ResourceManager.GetString("lblOrganizationName", resourceCulture);
            }
        }
        
        public static string NonCommercialTemporaryUsage {
            get {
                return ResourceManager.GetString("NonCommercialTemporaryUsage", resourceCulture);
            }
        }
        
        public static string NonCommercialUsage {
            get {
                return ResourceManager.GetString("NonCommercialUsage", resourceCulture);
            }
        }
        
        public static string productDescription {
            get {
                return ResourceManager.GetString("productDescription", resourceCulture);
            }
        }
        
        public static string productId {
            get {
                return ResourceManager.GetString("productId", resourceCulture);
            }
        }
        
        public static string productName {
            get {
                return ResourceManager.GetString("productName", resourceCulture);
            }
        }
        
        public static string rightHolder {
            get {
                return ResourceManager.GetString("rightHolder", resourceCulture);
            }
        }
        
        public static string TrialUsage {
            get {
                return ResourceManager.GetString("TrialUsage", resourceCulture);
            }
        }
    }
}
