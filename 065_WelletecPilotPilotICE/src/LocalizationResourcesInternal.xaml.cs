/*
 * Gives access to localized strings through a static facade. On first use it creates a resource
 * dictionary loaded from XAML and then looks keys up in it. The Dictionary setter lets any other
 * ILocalizationDictionary replace that instance. Each lookup locks on the current dictionary
 * object, and the XAML-backed implementation casts the resource found under the key to string.
 */
using System.Windows;

namespace Welletec.Pilot.PilotICE
{
    public interface ILocalizationDictionary
    {
        string GetLocalizedValue(string key);
    }

    public static class LocalizationResources
    {
        internal static ILocalizationDictionary Instance;

        public static ILocalizationDictionary Dictionary
        {
            get
            {
                // Creation is lazy: the XAML dictionary is built only on first read, and only when
                // nothing was assigned through the setter beforehand.
                if (Instance == null)
                    Instance = LocalizationResourcesInternal.GetInstance();

                return Instance;
            }
            set { Instance = value; }
        }

        public static string DefaultAutoimportDirectoryName
        {
            get { return GetLocalizedValue("DefaultAutoimportDirectoryName"); }
        }

        public static string MenuServiceHeader
        {
            get { return GetLocalizedValue("MenuServiceHeader"); }
        }

        public static string GetLocalizedValue(string key)
        {
            // Locking on the dictionary object makes lookups through this facade run one at a time
            // for that instance.
            lock(Dictionary)
                return Dictionary.GetLocalizedValue(key);
        }
    }

    public partial class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary
    {
        private LocalizationResourcesInternal()
        {
            InitializeComponent();
        }

        public static LocalizationResourcesInternal GetInstance()
        {
            return new LocalizationResourcesInternal();
        }

        public string GetLocalizedValue(string key)
        {
            // The resource is cast to string, so a key whose resource is of another type throws
            // InvalidCastException.
            return (string)this[key];
        }
    }
}
