/*
 * A WPF templated control that holds two content slots, LeftContent and RightContent, and lets the
 * left one be hidden and shown again through ShowCommand and HideCommand. OnApplyTemplate binds
 * named presenters in the template to those slots and hooks mouse events on the right presenter
 * and the splitter. While the left panel is hidden, moving the mouse along the left edge of the
 * right content raises IsPopupOpen. Entering the splitter raises IsHideButtonVisible. After each
 * raise, RunOnceTimer is given a callback with the argument 2000 that sets the flag back to false.
 * The flags are plain fields that raise PropertyChanged, so the template reacts by binding to
 * them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.HidingPanel
{
    /// <summary>
    /// OnApplyTemplate stores this part in LayoutRoot. LayoutRoot is null if the template has no
    /// such element or if the element is not a Grid.
    /// </summary>
    [TemplatePart(Name = "PART_LayoutRoot", Type = typeof(Grid))]
    public class HidingPanel : Control, INotifyPropertyChanged
    {
        #region commands
        private readonly DelegateCommand _showCommand;
        private readonly DelegateCommand _hideCommand;
        #endregion

        #region members
        private bool _isPopupOpen;
        private bool _isLeftPanelHidden;
        private bool _isHideButtonVisible;
        #endregion

        #region dependency properties
        public static readonly DependencyProperty RightContentProperty = DependencyProperty.Register(
            "RightContent", typeof (FrameworkElement), typeof (HidingPanel), new FrameworkPropertyMetadata(default(FrameworkElement)));

        public static readonly DependencyProperty LeftContentProperty = DependencyProperty.Register(
            "LeftContent", typeof (FrameworkElement), typeof (HidingPanel), new FrameworkPropertyMetadata(default(FrameworkElement)));
        #endregion

        public HidingPanel()
        {
            _showCommand = new DelegateCommand(ShowLeftPanel);
            _hideCommand = new DelegateCommand(HideLeftPanel);
            IsLeftPanelHidden = false;
        }

        static HidingPanel()
        {
            // Without this override, WPF would not look up a default style keyed by HidingPanel.
            // The control would then get no template, and none of the named parts would be found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HidingPanel), new FrameworkPropertyMetadata(typeof(HidingPanel)));
        }

        #region properties
        public FrameworkElement RightContent
        {
            get { return (FrameworkElement) GetValue(RightContentProperty); }
            set { SetValue(RightContentProperty, value); }
        }

        public FrameworkElement LeftContent
        {
            get { return (FrameworkElement) GetValue(LeftContentProperty); }
            set { SetValue(LeftContentProperty, value); }
        }

        public ICommand ShowCommand
        {
            get { return _showCommand; }
        }

        public ICommand HideCommand
        {
            get { return _hideCommand; }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every set, even when the value does not change.
        /// </summary>
        public bool IsLeftPanelHidden
        {
            get => _isLeftPanelHidden;
            set
            {
                _isLeftPanelHidden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting true notifies listeners and then schedules a reset. Setting false only notifies
        /// listeners. Every true set schedules a new reset of its own.
        /// </summary>
        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                _isPopupOpen = value;
                OnPropertyChanged();

                if (!_isPopupOpen)
                {
                    return;
                }

                RunOnceTimer.Execute(() =>
                {
                    // The callback goes through the property rather than the field, so bindings
                    // are notified when the flag closes.
                    IsPopupOpen = false;
                }, 2000);
            }
        }

        public bool IsHideButtonVisible
        {
            get => _isHideButtonVisible;
            set
            {
                _isHideButtonVisible = value;
                OnPropertyChanged();

                if (!_isHideButtonVisible)
                {
                    return;
                }

                RunOnceTimer.Execute(() =>
                {
                    IsHideButtonVisible = false;
                }, 2000);
            }
        }

        public Grid LayoutRoot { get; private set; }

        #endregion //End Properties

        #region overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LayoutRoot = GetTemplateChild("PART_LayoutRoot") as Grid;

            // The bindings are set in code with Source set to this control, so the presenters show
            // the content no matter what the template binds. A presenter that is missing or has
            // another type is skipped.
            var leftContentPresenter = GetTemplateChild("leftContentPresenter") as ContentPresenter;
            if (leftContentPresenter != null)
            {
                leftContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("LeftContent") { Source = this });
            }

            var rightContentPresenter = GetTemplateChild("rightContentPresenter") as ContentPresenter;
            if (rightContentPresenter != null)
            {
                rightContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("RightContent") { Source = this });
                rightContentPresenter.MouseMove += RightContentOnMouseMove;
            }

            var gridSplitter = GetTemplateChild("gridSplitter") as GridSplitter;
            if (gridSplitter != null)
            {
                gridSplitter.MouseEnter += GridSplitterOnMouseEnter;
            }
        }
        #endregion

        #region methods
        private void GridSplitterOnMouseEnter(object sender, MouseEventArgs e)
        {
            IsHideButtonVisible = true;
        }

        private void RightContentOnMouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to the right content presenter handling the event. A
            // MouseMoveEventArgs carries its own Position, which replaces it.
            var position = e.GetPosition((sender as UIElement));
            if (e is MouseMoveEventArgs args)
            {
                position = args.Position;
            }

            // The edge zone only matters while the left panel is hidden.
            if (!IsLeftPanelHidden)
            {
                return;
            }

            // Positions with 0 < X <= 10 count as the edge. For example, X = 5 opens the popup,
            // while X = 0 or X = 11 does nothing.
            if (position.X > 0 && position.X <= 10)
            {
                // Setting false first produces two change notifications. A bound popup therefore
                // reopens even if it is already open, and a fresh reset is scheduled.
                IsPopupOpen = false;
                IsPopupOpen = true;
            }
        }

        private void HideLeftPanel()
        {
            IsLeftPanelHidden = true;
            // Hiding the panel also closes any popup that is still open.
            IsPopupOpen = false;
        }

        private void ShowLeftPanel()
        {
            IsLeftPanelHidden = false;
            // Showing the panel clears both temporary flags, so no popup or hide button is left
            // behind.
            IsPopupOpen = false;
            IsHideButtonVisible = false;
        }
        #endregion


        #region notify property changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local first means that a subscriber removed between the
            // null check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
