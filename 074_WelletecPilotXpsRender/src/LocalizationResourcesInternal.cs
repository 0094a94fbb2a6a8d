namespace Welletec.Pilot.XpsRender
{
    using System.Windows;

    /// <summary>
    /// Internal localization (translation) for plugin.
    /// </summary>
    public partial class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationResourcesInternal"/> class.
        /// </summary>
        private LocalizationResourcesInternal()
        {
            // Loads the entries of the linked XAML dictionary into this instance.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets new instance of localization resource dictionary.
        /// </summary>
        /// <returns>New <see cref="LocalizationResourcesInternal"/> object.</returns>
        public static LocalizationResourcesInternal GetInstance()
        {
            // Each call builds and loads a new dictionary.
            return new LocalizationResourcesInternal();
        }

        /// <summary>
        /// Get localized value by key.
        /// </summary>
        /// <param name="key">Localization key.</param>
        /// <returns>Localized value.</returns>
        public string GetLocalizedValue(string key)
        {
            // Assumes every entry under the key is a string: a non-string value throws
            // InvalidCastException. A missing key returns null from the ResourceDictionary
            // indexer, so the caller gets null.
            return (string)this[key];
        }
    }
}
