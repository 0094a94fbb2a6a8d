/*
 * Holds the view models for the left and right halves of a two-pane panel and tracks whether the
 * left pane is hidden. The toggle command flips that flag and switches its hint between the show
 * and hide resource texts. It then raises change notifications so bound views refresh both the
 * pane state and the hint.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    internal class CollapsiblePanelViewModel : PropertyChangedBase
    {
        private bool _isLeftPanelHidden;
        private readonly DelegateCommand<object> _toggleNavigationCommand;
        private readonly object _leftContentViewModel;
        private readonly object _rightContentViewModel;

        public CollapsiblePanelViewModel(object leftContentViewModel, object rightContentViewModel)
        {
            _leftContentViewModel = leftContentViewModel;
            _rightContentViewModel = rightContentViewModel;
            var hint = Properties.Resources.HideNavigation;
            // The hint starts as the hide text because _isLeftPanelHidden starts false, so the
            // left pane is visible.
            _toggleNavigationCommand = new DelegateCommand<object>(Toggle) { Hint = hint };
        }

        public bool IsLeftPanelHidden
        {
            get
            {
                return _isLeftPanelHidden;
            }

            set
            {
                _isLeftPanelHidden = value;
                NotifyOfPropertyChange(nameof(IsLeftPanelHidden));                
            }
        }

        public ICommand ToggleNavigationCommand { get { return _toggleNavigationCommand; } }
        public string ToggleHintText { get { return _toggleNavigationCommand.Hint; } }
        public object LeftContentViewModel { get { return _leftContentViewModel; } }
        public object RightContentViewModel { get { return _rightContentViewModel; } }

        private void Toggle(object isForcedHide)
        {
            // A true parameter means hide only. If the pane is already hidden, the call does
            // nothing, so a forced hide never reopens it.
            if ((Boolean)isForcedHide && _isLeftPanelHidden)
                return;

            IsLeftPanelHidden = !_isLeftPanelHidden;
            _toggleNavigationCommand.Hint = _isLeftPanelHidden ? Properties.Resources.ShowNavigation : Properties.Resources.HideNavigation;
            // ToggleHintText is read from the command's Hint, so its change is announced
            // explicitly after the Hint is replaced.
            NotifyOfPropertyChange(nameof(ToggleHintText));
        }
    }
}
