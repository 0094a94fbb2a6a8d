/*
 * Backs the localization lookup with XAML-declared resources, and GetInstance returns a new
 * instance on each call.
 */
using System.Windows;

namespace Welletec.Pilot.UpdateManager
{
	public partial class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary
	{    
		LocalizationResourcesInternal()
		{
			InitializeComponent();
		}

		public static LocalizationResourcesInternal GetInstance()
		{
			return new LocalizationResourcesInternal();
		}

		public string GetLocalizedValue(string key)
		{
			// A missing key yields null, and a non-string entry throws on the cast.
			return (string) this[key];        
		}
	} 
}
