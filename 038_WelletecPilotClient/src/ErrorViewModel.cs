using System;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The red strip at the top of the main window (026's MainView binds it): the licence error the
    /// connection reports, with "More" showing the server's error and "Close" hiding the strip.
    /// </summary>
    public class ErrorViewModel : PropertyChangedBase
    {
        private bool _isErrorViewVisible;
        private string _errorDescription;
        private string _errorTip;
        private Exception _error;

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
        public bool Expires => false;
        public string ExpiresSoonLocalizedString => null;

        public ICommand ShowMoreInfoCommand { get; }
        public ICommand HideErrorCommand { get; }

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
    /// The attention strip under it (026's MainView binds it); nothing in the client raises an
    /// attention, so it stays hidden.
    /// </summary>
    public class AttentionViewModel : PropertyChangedBase
    {
        public bool IsAttentionViewVisible => false;
        public string AttentionDescription => null;
        public bool IsMoreButtonVisible => false;
        public bool IsMainButtonVisible => false;
        public ICommand MainCommand => null;
        public string MainCommandName => null;
        public ICommand ShowMoreInfoCommand => null;
        public bool Expires => false;
        public string ExpiresSoonLocalizedString => null;
    }
}
