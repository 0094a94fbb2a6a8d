/*
 * A XAML resource dictionary whose private constructor leaves GetInstance as the only way to
 * create it.
 */
using System.Windows;

namespace Welletec.Pilot.Installer.Dialogs
{
    /// <summary>
    /// The string table LocalizationResources reads by key.
    /// </summary>
    public partial class LocalizationResourcesInternal : ResourceDictionary
    {
        private LocalizationResourcesInternal()
        {
            InitializeComponent();
        }

        public static LocalizationResourcesInternal GetInstance()
        {
            // Not cached: every call loads the markup again and returns a separate dictionary.
            return new LocalizationResourcesInternal();
        }
    }
}
