using System;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using ControlsResources = Welletec.Pilot.Controls.Properties.Resources;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The red strip at the top of the main window (026's MainView binds it): the licence error the
    /// connection reports, with "More" showing the server's error and "Close" hiding the strip;
    /// its hint tells when the licence's trial period has ended.
    /// </summary>
    public class ErrorViewModel : PropertyChangedBase
    {
        private bool _isErrorViewVisible;
        private string _errorDescription;
        private string _errorTip;
        private Exception _error;
        private bool _expires;
        private readonly LicenseInformationResolver _licenseResolver = new LicenseInformationResolver();

        public ErrorViewModel(IDialogService dialogService)
        {
            // Shown only while there is an error (IsMoreButtonVisible).
            ShowMoreInfoCommand = new DelegateCommand(() => dialogService.ShowException(_error));
            HideErrorCommand = new DelegateCommand(Hide);
        }

        public bool IsErrorViewVisible
        {
            get => _isErrorViewVisible;
            private set
            {
                _isErrorViewVisible = value;
                NotifyOfPropertyChange(nameof(IsErrorViewVisible));
            }
        }

        public string ErrorDescription
        {
            get => _errorDescription;
            private set
            {
                _errorDescription = value;
                NotifyOfPropertyChange(nameof(ErrorDescription));
            }
        }

        public string ErrorTip
        {
            get => _errorTip;
            private set
            {
                _errorTip = value;
                NotifyOfPropertyChange(nameof(ErrorTip));
            }
        }

        public bool IsMoreButtonVisible => _error != null;
        public bool IsCloseButtonVisible => true;
        public bool IsMainButtonVisible => false;
        public ICommand MainCommand => null;
        public string MainCommandName => null;
        public bool Expires
        {
            get => _expires;
            private set
            {
                _expires = value;
                NotifyOfPropertyChange(nameof(Expires));
            }
        }

        public string ExpiresSoonLocalizedString => ControlsResources.TrialPeriodHasExpired;

        public ICommand ShowMoreInfoCommand { get; }
        public ICommand HideErrorCommand { get; }

        /// <summary>
        /// The licence the server sent: the hint shows once its trial period has ended (TrialDemo).
        /// </summary>
        public void SetLicense(LicenseExternalData license)
        {
            if (license == null)
                _licenseResolver.Reset();
            else
                _licenseResolver.Update(license.IsCorrupted, license.IsFreeLicense, license.IsTrial, license.IsExpired, license.IsTemporary, license.IsDamaged);
            Expires = _licenseResolver.State == LicenseState.TrialDemo;
        }

        public void Show(string description, string tip, Exception error)
        {
            _error = error;
            ErrorDescription = description;
            ErrorTip = tip;
            NotifyOfPropertyChange(nameof(IsMoreButtonVisible));
            IsErrorViewVisible = !string.IsNullOrEmpty(description);
        }

        public void Hide()
        {
            IsErrorViewVisible = false;
        }
    }

    /// <summary>
    /// The attention strip under it (026's MainView binds it): shown while the licence's trial
    /// period runs, with its end date; "More" shows the licence in the about dialog.
    /// </summary>
    public class AttentionViewModel : PropertyChangedBase
    {
        private LicenseExternalData _license;
        private bool _isAttentionViewVisible;
        private readonly LicenseInformationResolver _licenseResolver = new LicenseInformationResolver();

        public AttentionViewModel(IDialogService dialogService)
        {
            ShowMoreInfoCommand = new DelegateCommand(() => dialogService.ShowAboutDialog(_license, DialogShowMode.Dependent));
        }

        public bool IsAttentionViewVisible
        {
            get => _isAttentionViewVisible;
            private set
            {
                _isAttentionViewVisible = value;
                NotifyOfPropertyChange(nameof(IsAttentionViewVisible));
                NotifyOfPropertyChange(nameof(IsMoreButtonVisible));
                NotifyOfPropertyChange(nameof(Expires));
                NotifyOfPropertyChange(nameof(ExpiresSoonLocalizedString));
            }
        }

        public string AttentionDescription => LocalizationResources.LicenseWindowTitleTrial;
        public bool IsMoreButtonVisible => IsAttentionViewVisible;
        public bool IsMainButtonVisible => false;
        public ICommand MainCommand => null;
        public string MainCommandName => null;
        public ICommand ShowMoreInfoCommand { get; }
        public bool Expires => IsAttentionViewVisible;
        public string ExpiresSoonLocalizedString => _license == null ? null
            : string.Format(ControlsResources.TrialPeriodUntil, _license.ValidTo.ToShortDateString());

        /// <summary>
        /// The licence the server sent: the strip shows while its trial period runs (TrialFull).
        /// </summary>
        public void SetLicense(LicenseExternalData license)
        {
            _license = license;
            if (license == null)
                _licenseResolver.Reset();
            else
                _licenseResolver.Update(license.IsCorrupted, license.IsFreeLicense, license.IsTrial, license.IsExpired, license.IsTemporary, license.IsDamaged);
            IsAttentionViewVisible = _licenseResolver.State == LicenseState.TrialFull;
        }
    }
}
