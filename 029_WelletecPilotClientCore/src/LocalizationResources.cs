using System;
using System.Windows;

namespace Welletec.Pilot.ClientCore
{
    public static class LocalizationResources
    {
        internal static ILocalizationDictionary Instance;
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
            set
            {
                Instance = value;
            }
        }

        public static string ReferenceBookAttributeValuesSeparator
        {
            get
            {
                return GetLocalizedValue(nameof(ReferenceBookAttributeValuesSeparator));
            }
        }

        public static string UniqueVerificationTitle => GetLocalizedValue(nameof(UniqueVerificationTitle));

        public static string UniqueVerificationSubTitle => GetLocalizedValue(nameof(UniqueVerificationSubTitle));

        public static string UniqueCheckingProcessName => GetLocalizedValue(nameof(UniqueCheckingProcessName));

        public static string UniqueCheckingDescription => GetLocalizedValue(nameof(UniqueCheckingDescription));

        public static string UniqueCheckingErrorSolution => GetLocalizedValue(nameof(UniqueCheckingErrorSolution));

        public static string GoToFoundElement => GetLocalizedValue(nameof(GoToFoundElement));

        public static string ContinueCreating => GetLocalizedValue(nameof(ContinueCreating));

        public static string ExtendedDateTimeShowTime => GetLocalizedValue(nameof(ExtendedDateTimeShowTime));

        public static string ExtendedDateTimeCalendarDays => GetLocalizedValue(nameof(ExtendedDateTimeCalendarDays));

        public static string ExtendedDateTimeDaysToday => GetLocalizedValue(nameof(ExtendedDateTimeDaysToday));

        public static string ExtendedDateTimeOneDay => GetLocalizedValue(nameof(ExtendedDateTimeOneDay));

        public static string ExtendedDateTimeTwoDays => GetLocalizedValue(nameof(ExtendedDateTimeTwoDays));

        public static string ExtendedDateTimeManyDays => GetLocalizedValue(nameof(ExtendedDateTimeManyDays));

        public static string ExtendedDateTimeDaysHint => GetLocalizedValue(nameof(ExtendedDateTimeDaysHint));

        public static string ObjectCreatorFormatString => GetLocalizedValue(nameof(ObjectCreatorFormatString));

        public static string IncorrectModifiedNumeratorValue => GetLocalizedValue(nameof(IncorrectModifiedNumeratorValue));

        public static string ExtensionsFeatures => GetLocalizedValue(nameof(ExtensionsFeatures));

        public static string GetLocalizedValue(string key)
        {
            lock (Dictionary)
            {
                return Dictionary.GetLocalizedValue(key);
            }
        }
    }

    public class LocalizationResourcesInternal : ResourceDictionary, ILocalizationDictionary, System.Windows.Markup.IComponentConnector
	{
		private bool _contentLoaded;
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
            return (string)this[key];
        }

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
            Uri value = new Uri("/Welletec.Pilot.Desktop;component/translation/localizationresources.xaml", UriKind.Relative);
			Application.LoadComponent(this, value);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}
	}
}
