/*
 * Adds a main-view menu item with a submenu holding an enable toggle and an About entry, and keeps
 * the item's icon and headers in step with the license state and the IsEnabled setting. Build must
 * run first, because it captures the dispatcher and the item builders. Before that,
 * UpdateMenuItems does nothing, since each call goes through a null-conditional operator.
 * License-received events and IsEnabled changes both lead to UpdateMenuItems, which runs the
 * refresh on the captured dispatcher. A click on the toggle flips the setting, and the resulting
 * PropertyChanged event triggers the refresh.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using Welletec.Pilot.PDF2XPS.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PDF2XPS
{
    [Export(typeof(IMenu<MainViewContext>))]
    internal class MainMenu : IMenu<MainViewContext>
    {
        private const string PDF_2_XPS_MAIN_MENU = "PDF2XPSMainMenu";
        private const string PDF_2_XPS_IS_ENABLED = "PDF2XPSIsEnabled";
        private const string PDF_2_XPS_ABOUT = "PDF2XPSAbout";

        private const string DISABLED_ICON = "disabled.svg";
        private const string ERROR_ICON = "error.svg";
        private const string RELEASED_ICON = "released.svg";

        private readonly ILicenseHolder _licenseHolder;
        private readonly IDialogService _dialogService;
        private readonly ISettings _settings;

        private IMenuItemBuilder _mainMenuItemBuilder;
        private IMenuItemBuilder _aboutItemBuilder;
        private Dispatcher _dispatcher;

        [ImportingConstructor]
        public MainMenu(ILicenseHolder licenseHolder, IDialogService dialogService, ISettings settings)
        {
            _licenseHolder = licenseHolder;
            _licenseHolder.OnLicenseReceivedEventHandler += OnLicenseReceivedEventHandler;
            _dialogService = dialogService;
            _settings = settings;
            _settings.PropertyChanged += SettingsOnPropertyChanged;
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // nameof here yields "IsEnabled", so changes to other properties, such as
            // IsNeedToUseLicense, leave the menu untouched.
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(_settings.IsEnabled)))
            {
                UpdateMenuItems();
            }
        }

        private void OnLicenseReceivedEventHandler(object sender, EventArgs eventArgs)
        {
            UpdateMenuItems();
        }

        private void UpdateMenuItems()
        {
            // Invoke is synchronous, so the thread that raised the event waits until the UI thread
            // has applied the update.
            _dispatcher?.Invoke(() =>
            {
                var icon = GetMainMenuIcon();
                // A newline is appended to the header only when LicenseState is None; every other
                // state uses the plain PDF2XPS text.
                _mainMenuItemBuilder?.WithIcon(icon)
                    .WithHeader(
                        _licenseHolder.LicenseState == LicenseState.None
                            ? Welletec.Pilot.PDF2XPS.Properties.Resources.PDF2XPS + Environment.NewLine
                            : Welletec.Pilot.PDF2XPS.Properties.Resources.PDF2XPS);

                // When the license is not captured, the header becomes the About text, a comma,
                // the lower-cased state label from ResourcesHelper and an exclamation mark.
                _aboutItemBuilder?.WithHeader(_licenseHolder.IsLicenseCaptured()
                    ? Welletec.Pilot.PDF2XPS.Properties.Resources.AboutPDF2XPS
                    : $"{Welletec.Pilot.PDF2XPS.Properties.Resources.AboutPDF2XPS}, {ResourcesHelper.GetLicenseStateText(_licenseHolder.LicenseState).ToLower()}!");
            });
        }

        /// <summary>
        /// The order of checks sets priority, and a disabled setting wins over every license state.
        /// Captured and None both return an empty array. For example, enabled, not captured and
        /// Released gives released.svg, while enabled with OverflowLicenseCount falls through to
        /// error.svg.
        /// </summary>
        private byte[] GetMainMenuIcon()
        {
            if (!_settings.IsEnabled)
            {
                return IconLoader.GetIcon(DISABLED_ICON);
            }

            if (_licenseHolder.IsLicenseCaptured())
            {
                return new byte[0];
            }

            if (_licenseHolder.LicenseState == LicenseState.Released)
            {
                return IconLoader.GetIcon(RELEASED_ICON);
            }

            if (_licenseHolder.LicenseState == LicenseState.None)
            {
                return new byte[0];
            }

            return IconLoader.GetIcon(ERROR_ICON);
        }

        public void Build(IMenuBuilder builder, MainViewContext context)
        {
            // Later updates are marshalled to whichever thread calls Build.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _mainMenuItemBuilder = builder.AddItem(PDF_2_XPS_MAIN_MENU, 1);
            var subMenu = _mainMenuItemBuilder.WithSubmenu();
            // The checked state is read only here and is not refreshed by UpdateMenuItems.
            subMenu.AddCheckableItem(PDF_2_XPS_IS_ENABLED, 0)
                .WithIsChecked(_settings.IsEnabled)
                .WithHeader(Welletec.Pilot.PDF2XPS.Properties.Resources.IsEnabledMenuCaption);
            _aboutItemBuilder = subMenu.AddItem(PDF_2_XPS_ABOUT, 1);
            UpdateMenuItems();
        }

        /// <summary>
        /// The two names are tested independently, and unknown names do nothing.
        /// </summary>
        public void OnMenuItemClick(string name, MainViewContext context)
        {
            if (name == PDF_2_XPS_ABOUT)
            {
                _dialogService.ShowAboutDialog();
            }
            if (name == PDF_2_XPS_IS_ENABLED)
            {
                // With the Settings class shown, this setter saves to disk and raises
                // PropertyChanged, which in turn calls UpdateMenuItems.
                _settings.IsEnabled = !_settings.IsEnabled;
            }
        }
    }
}
