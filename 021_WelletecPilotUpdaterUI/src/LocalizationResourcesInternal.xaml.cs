/*
 * Loads the string resources from the companion XAML and returns them by key.
 */
using System.Windows;

namespace Welletec.Pilot.Updater.UI
{
    /// <summary>
    /// Класс для доступа к строкам локализации
    /// </summary>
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
            // A key not in the dictionary returns null, and a value that is not a string makes the
            // cast throw.
            return (string)this[key];
        }
    }
}
