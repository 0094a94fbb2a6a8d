/*
 * Exposes localized UI strings through one swappable dictionary, which is created from the
 * XAML-backed resource set the first time it is read. Each named property passes its own name as
 * the key to GetLocalizedValue, which locks on the current dictionary before the lookup.
 */
using System.Windows;

namespace Welletec.Pilot.UpdateManager
{
	using System.Collections.Generic;

	public static class LocalizationResources
	{
		/// <summary>
		/// Stays null until the Dictionary getter first runs or a caller assigns a dictionary, and
		/// an assignment replaces the default for all later lookups.
		/// </summary>
		internal static ILocalizationDictionary Instance = null;
		public static ILocalizationDictionary Dictionary
		{
			get
			{
				if (Instance == null)
				{
					Instance = LocalizationResourcesInternal.GetInstance();
				}

				return Instance;
			}
			set { Instance = value; }
		}
		
		public static string PilotClientUpdateIsRunning { get { return GetLocalizedValue("PilotClientUpdateIsRunning"); } }
		public static string PilotClientUpdateRestartRequiered { get { return GetLocalizedValue("PilotClientUpdateRestartRequiered"); } }
		public static string PilotClientIsNewerThanServerMessage { get { return GetLocalizedValue("PilotClientIsNewerThanServerMessage"); } }
		public static string PilotServerVersionIsUnknown { get { return GetLocalizedValue("PilotServerVersionIsUnknown"); } }
		public static string PilotUpdaterNotInstalledOrStopped { get { return GetLocalizedValue("PilotUpdaterNotInstalledOrStopped"); } }
		public static string PilotUpdaterUnableToPerformUpdate { get { return GetLocalizedValue("PilotUpdaterUnableToPerformUpdate"); } }
		public static string RestartCommandCaption { get { return GetLocalizedValue("RestartCommandCaption"); } }
		public static string DeferCommandCaption { get { return GetLocalizedValue("DeferCommandCaption"); } }
		public static string UpdateDialogTitleFormat { get { return GetLocalizedValue("UpdateDialogTitleFormat"); } }
		public static string DownloadingUpdateProgressFormatString { get { return GetLocalizedValue("DownloadingUpdateProgressFormatString"); } }
		/// <summary>
		/// The lock is taken on the dictionary object itself, so concurrent lookups against the
		/// same instance run one at a time.
		/// </summary>
		public static string GetLocalizedValue(string key)
		{
			lock (Dictionary)
				return Dictionary.GetLocalizedValue(key);
		}
	}
}
