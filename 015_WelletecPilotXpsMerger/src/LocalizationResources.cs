/*
 * Supplies localized UI strings by key. Each static property passes its own name to
 * GetLocalizedValue, which reads from one shared dictionary. That dictionary is created on first
 * use from a markup-backed ResourceDictionary, or it can be replaced through the Dictionary
 * setter, for example with another ILocalizationDictionary.
 */
using System.Resources;
using System.Windows;

namespace Welletec.Pilot.XpsMerger
{
    public static class LocalizationResources
    {
        /// <summary>
        /// Shared by every lookup; it stays null until Dictionary is first read or assigned.
        /// </summary>
        internal static ILocalizationDictionary Instance;
        public static ILocalizationDictionary Dictionary
        {
            get
            {
                // The instance is built on the first read when nothing has been assigned; an
                // assignment replaces it for all later lookups.
                if (Instance == null)
                {
                    Instance = LocalizationResourcesInternal.GetInstance();
                }
                return Instance;
            }
            set { Instance = value; }
        }

        /// <summary>
        /// The property name is the resource key, so the markup key must match it exactly, and
        /// renaming a property changes which entry is read.
        /// </summary>
        public static string PageNumerationSettings => GetLocalizedValue(nameof(PageNumerationSettings));
        public static string ExcludePages => GetLocalizedValue(nameof(ExcludePages));
        public static string ExcludePagesToolTip => GetLocalizedValue(nameof(ExcludePagesToolTip));
        public static string InvalidPageRangeErrorMessage => GetLocalizedValue(nameof(InvalidPageRangeErrorMessage));
        public static string InitialValue => GetLocalizedValue(nameof(InitialValue));
        public static string InitialValueToolTip => GetLocalizedValue(nameof(InitialValueToolTip));
        public static string Font => GetLocalizedValue(nameof(Font));
        public static string PdfIsNotSupported => GetLocalizedValue(nameof(PdfIsNotSupported));
        public static string AddDocumentsHint => GetLocalizedValue(nameof(AddDocumentsHint));
        public static string EmbedGraphicElements => GetLocalizedValue(nameof(EmbedGraphicElements));
        public static string FloatingGraphicElementsSettings => GetLocalizedValue(nameof(FloatingGraphicElementsSettings));
        public static string GeneratingDocument => GetLocalizedValue(nameof(GeneratingDocument));
        public static string PageCopied => GetLocalizedValue(nameof(PageCopied));
        public static string EmbedTextLabels => GetLocalizedValue(nameof(EmbedTextLabels));

        public static string GetLocalizedValue(string key)
        {
            // The lock is taken on whichever dictionary is current at call time, so replacing
            // Dictionary means later calls lock the new object.
            lock (Dictionary)
            {
                return Dictionary.GetLocalizedValue(key);
            }
        }
    }

    /// <summary>
    /// This is used internally to synchronously load localization dictionaries.
    /// </summary>
    public partial class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary
    {
        /// <summary>
        /// The constructor is private, so GetInstance is the way to create one, and each call
        /// builds a fresh instance.
        /// </summary>
        LocalizationResourcesInternal()
        {
            // This loads the entries declared in the partial class's markup so the indexer can
            // find the keys.
            InitializeComponent();
        }

        public static LocalizationResourcesInternal GetInstance()
        {
            return new LocalizationResourcesInternal();
        }

        public string GetLocalizedValue(string key)
        {
            // The stored value must be a string; any other type makes this cast throw
            // InvalidCastException.
            return (string)this[key];
        }
    }

    /// <summary>
    /// This interface can be used to access localization resources dictionaries.
    /// </summary>
    public interface ILocalizationDictionary
    {
        string GetLocalizedValue(string key);
    }
}
