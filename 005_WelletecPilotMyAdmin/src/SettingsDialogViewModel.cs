/*
 * A view model for the general settings dialog that edits the theme, UI language and beta-update
 * flag held by an IApplicationSettingsProvider. The constructor copies the stored settings into
 * bindable properties. Each setter raises PropertyChanged and marks the data as changed, which
 * enables OkCommand. InfoMessage compares the pending choices with the stored settings to show a
 * restart notice. Nothing is written back until OK runs OnOk, which assigns the choices and calls
 * SaveSettings.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements.Properties;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Welletec.Pilot.MyAdmin
{

    class SettingsDialogViewModel : INotifyPropertyChanged
    {
        private readonly IApplicationSettingsProvider _settingsProvider;
        private IEnumerable<CultureInfo> _supportedCultures;
        private CultureInfo _selectedCulture;
        private bool _checkForBetaUpdates;
        private readonly DelegateCommand _okCommand;
        private bool _isDataChanged;
        private ThemeNames _selectedTheme;

        public SettingsDialogViewModel(IApplicationSettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                throw new ArgumentNullException(nameof(settingsProvider));

            _settingsProvider = settingsProvider;
            Themes = new List<ThemeNames>(new[] { ThemeNames.Light, ThemeNames.Dark });

            // The command must exist before the setters below run, because OnDataChanged calls
            // RaiseCanExecuteChanged on it. The predicate reads the field on each CanExecute
            // query.
            _okCommand = new DelegateCommand(OnOk, () => _isDataChanged);

            SelectedTheme = _settingsProvider.Settings.Theme;

            InitializeCultures(settingsProvider.Settings.Language);

            CheckForBetaUpdates = settingsProvider.Settings.UpdateServerSettings.CheckBetaChannel;

            // The setters above set the flag while loading the initial values, so it is cleared
            // last to keep OK disabled until the user edits something.
            _isDataChanged = false;
        }

        public string InfoMessage
        {
            get
            {
                // A null stored language counts as unchanged when the selection equals the culture
                // that GetCurrentCultureFromSupported picks, which is the same fallback
                // InitializeCultures uses.
                bool sameAsPrevLanguage = (_selectedCulture.Name == _settingsProvider.Settings.Language) || (_settingsProvider.Settings.Language == null && _selectedCulture.Name == ApplicationCultureInfo.GetCurrentCultureFromSupported().Name);
                bool sameAsPrevTheme = _selectedTheme == _settingsProvider.Settings.Theme;
                // Returns null only when both match, for example stored Light with Light selected
                // and the same language. A change to either one yields the restart text. The beta
                // flag is not compared.
                return !sameAsPrevLanguage || !sameAsPrevTheme ? Resources.RestartRequired : null;
            }
        }

        public IEnumerable<CultureInfo> SupportedCultures
        {
            get { return _supportedCultures; }
            set
            {
                _supportedCultures = value;
                NotifyOfPropertyChanged(() => SupportedCultures);
            }
        }

        public CultureInfo SelectedCulture
        {
            get { return _selectedCulture; }
            set
            {
                _selectedCulture = value;
                NotifyOfPropertyChanged(() => SelectedCulture);
                // InfoMessage depends on this selection, so its bindings are told to refresh as
                // well.
                NotifyOfPropertyChanged(() => InfoMessage);
                OnDataChanged();
            }
        }

        public IEnumerable<ThemeNames> Themes { get; set; }

        public ThemeNames SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                _selectedTheme = value;
                NotifyOfPropertyChanged(() => SelectedTheme);
                NotifyOfPropertyChanged(() => InfoMessage);
                OnDataChanged();
            }
        }

        public string Title { get { return Resources.GeneralSettingsCaption; } }

        public bool CheckForBetaUpdates
        {
            get { return _checkForBetaUpdates; }
            set
            {
                _checkForBetaUpdates = value;
                NotifyOfPropertyChanged(() => CheckForBetaUpdates);
                OnDataChanged();
            }
        }

        public ICommand OkCommand { get { return _okCommand; } }

        private void InitializeCultures(string language)
        {
            SupportedCultures = ApplicationCultureInfo.GetSupportedCultures();
            // The stored language is used only if it is non-empty and names a supported culture.
            // An unsupported or empty name falls back to the current supported culture.
            var isPreselectedCultureSupported = !string.IsNullOrEmpty(language)
                && SupportedCultures.Any(x => x.Name == language);

            SelectedCulture = isPreselectedCultureSupported
                ? SupportedCultures.First(x => x.Name == language)
                : ApplicationCultureInfo.GetCurrentCultureFromSupported();
        }

        private void OnOk()
        {
            // The properties are assigned on the provider's Settings object, and SaveSettings then
            // persists them.
            _settingsProvider.Settings.Theme = SelectedTheme;
            _settingsProvider.Settings.Language = SelectedCulture.Name;
            _settingsProvider.Settings.UpdateServerSettings.CheckBetaChannel = CheckForBetaUpdates;
            _settingsProvider.SaveSettings();
        }

        private void OnDataChanged()
        {
            // The flag is only ever set here, so reverting a choice to its original value still
            // leaves OK enabled.
            _isDataChanged = true;
            _okCommand.RaiseCanExecuteChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes the PropertyChanged delegate as it is at call time, so any handler subscribed
        /// before the call receives the event.
        /// </summary>
        private void NotifyOfPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            PropertyExtensions.NotifyOfPropertyChanged(this, property, PropertyChanged);
        }
    }
}
