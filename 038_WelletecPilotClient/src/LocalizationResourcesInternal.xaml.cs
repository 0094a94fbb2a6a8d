/*
 * Code-behind for a XAML resource dictionary that serves localized strings by key, with a new
 * dictionary loaded on each GetInstance call.
 */
using System.Windows;

namespace Welletec.Pilot.Client
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once InconsistentNaming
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
            // A missing key makes the indexer return null, which casts to null; a resource that is
            // not a string throws InvalidCastException.
            return (string)this[key];
        }
    }
}
