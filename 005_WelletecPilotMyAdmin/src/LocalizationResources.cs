/*
 * Each text property reads its key through GetLocalizedValue, which looks it up in the shared
 * dictionary. The dictionary is made on the first read unless one was set, and each lookup locks
 * on the dictionary object.
 */
namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's texts, looked up in the active ILocalizationDictionary on every read
    /// (LocalizationResourcesInternal unless another one is set).
    /// </summary>
    public static class LocalizationResources
    {
        /// <summary>
        /// Null until Dictionary is first read or set; setting it to null brings the default back
        /// on the next read.
        /// </summary>
        internal static ILocalizationDictionary Instance;

        public static ILocalizationDictionary Dictionary
        {
            get
            {
                if (Instance == null)
                    Instance = LocalizationResourcesInternal.GetInstance();

                return Instance;
            }
            set { Instance = value; }
        }

        /// <summary>
        /// Each text property passes its own name as the key, so a new text needs a property and a
        /// dictionary entry of the same name.
        /// </summary>
        public static string AttrSearchTitle
        {
            get { return GetLocalizedValue("AttrSearchTitle"); }
        }

        public static string AttrSearchDescription
        {
            get { return GetLocalizedValue("AttrSearchDescription"); }
        }

        public static string AttrSearchHelp
        {
            get { return GetLocalizedValue("AttrSearchHelp"); }
        }

        public static string DraftSearchTitle
        {
            get { return GetLocalizedValue("DraftSearchTitle"); }
        }

        public static string DraftSearchDescription
        {
            get { return GetLocalizedValue("DraftSearchDescription"); }
        }

        public static string DraftSearchHelp
        {
            get { return GetLocalizedValue("DraftSearchHelp"); }
        }

        public static string ConnectedTextFormatString
        {
            get { return GetLocalizedValue("ConnectedTextFormatString"); }
        }

        public static string ReferenceBookConfigurationMissingParam
        {
            get { return GetLocalizedValue("ReferenceBookConfigurationMissingParam"); }
        }

        public static string ImportFromAdTitle
        {
            get { return GetLocalizedValue("ImportFromAdTitle"); }
        }

        public static string GetLocalizedValue(string key)
        {
            // Lookups on the same dictionary run one at a time, even from several threads.
            lock (Dictionary)
                return Dictionary.GetLocalizedValue(key);
        }
    }
}
