/*
 * Exposes the strings of a XAML resource dictionary through a key-lookup interface, with instances
 * created only through the static factory.
 */
using System.Windows;

namespace Welletec.Pilot.MyAdmin
{
    public interface ILocalizationDictionary
    {
        string GetLocalizedValue(string key);
    }

    /// <summary>
    /// Interaction logic for Translation/LocalizationResources.xaml
    /// </summary>
    public partial class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary
    {
        private LocalizationResourcesInternal()
        {
            InitializeComponent();
        }
        
        public static LocalizationResourcesInternal GetInstance()
        {
            // Each call builds and loads a new dictionary, and nothing is cached.
            return new LocalizationResourcesInternal();
        }

        public string GetLocalizedValue(string key)
        {
            // A missing key returns null, while a resource that is not a string throws
            // InvalidCastException.
            return (string)this[key];
        }
    }
}
