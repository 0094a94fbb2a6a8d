/*
 * Holds the compare toolbar state: which of the text, overlay and manual modes is on, whether
 * selected pages are compared and whether an area is being drawn, plus the commands that change
 * them and step through differences. Flags are restored from saved settings on construction and
 * saved through SettingsSerializer. Most flag changes start a timer whose elapsed handler restarts
 * the compare through the dispatcher. Difference navigation is enabled only after
 * RaiseCommandsCanExecute reports Different. Positions passed to the executor are one less than
 * those raised in ChangeCurrentPosition or typed into the go-to command.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme;
using Welletec.Pilot.XpsRender.Properties;
using Timer = Welletec.Pilot.XpsRender.Annotations.Timer;

namespace Welletec.Pilot.XpsRender.Compare
{
    public class CompareSettingsPanelModel : PropertyChangedBase, ICompareSettings, ICompareMode, ICompareCommands, ISupportSettingsSerialization
    {
        private readonly ICompareExecutor _compareExecutor;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Starts as Error, so the difference commands stay disabled until a Different result is
        /// reported.
        /// </summary>
        private CompareResult _compareResult;
        /// <summary>
        /// Defers compare restarts after setting changes; its elapsed handler passes the restart to
        /// the dispatcher.
        /// </summary>
        private readonly Timer _saveSettingsTimer;
        private bool _isAreaChecked;
        private bool _isText;
        private bool _isOverlay;
        private bool _isByPages;
        private bool _isManual;
        private string _infoText;
        private bool _isInfoVisible;
        private bool _isAutoEnabled;

        public event EventHandler<CurrentPositionEventArgs> ChangeCurrentPosition;

        public CompareSettingsPanelModel(ICompareExecutor compareExecutor, IContextThreadDispatcher dispatcher)
        {
            _compareExecutor = compareExecutor;
            _dispatcher = dispatcher;
            _compareResult = CompareResult.Error;

            // Restore runs before the timer is created, so setters reached during it find
            // _saveSettingsTimer null and schedule no restart.
            SettingsSerializer.Current.Restore(this);

            _saveSettingsTimer = new Timer(500);
            _saveSettingsTimer.Elapsed += SaveSettingsTimerOnElapsed;
            IsEnabled = true;

            // If no mode was restored, text mode is chosen, matching FillDefaultValues; the timer
            // now exists, so this schedules a restart.
            if (!IsText && !IsManual && !IsOverlay)
            {
                IsText = true;
            }

            InitCommands();
        }

        private void InitCommands()
        {
            DrawCommand = new DelegateCommand(Draw)
            {
                Hint = Resources.AreaCompare,
                Caption = Resources.AreaCompare,
                Icon = Icons.Instance.AreaCompareIcon
            };

            CommandCompareByPages = new DelegateCommand(() => ToggleCompareByPages())
            {
                Icon = Icons.Instance.ByPagesModeIcon,
                Hint = Resources.CompareSelectedPages,
                Caption = Resources.CompareSelectedPages
            };

            // Text and overlay switches drop an active area first, then set all three mode flags
            // so only one is on.
            CommandTextMode = new DelegateCommand(() =>
            {
                ResetAreaOnModeChange();
                IsText = true;
                IsOverlay = false;
                IsManual = false;
            })
            {
                Icon = Icons.Instance.TextModeIcon,
                Hint = Resources.TextMode,
                Caption = Resources.TextMode
            };

            CommandOverlayMode = new DelegateCommand(() =>
            {
                ResetAreaOnModeChange();
                IsOverlay = true;
                IsText = false;
                IsManual = false;
            })
            {
                Icon = Icons.Instance.OverlayModeIcon,
                Hint = Resources.OverlayMode,
                Caption = Resources.OverlayMode
            };

            // Manual mode calls Reset whether or not an area was checked, clearing the info
            // message and the compare rectangles.
            CommandManualMode = new DelegateCommand(() =>
            {
                IsManual = true;
                IsOverlay = false;
                IsText = false;
                Reset();
            })
            {
                Icon = Icons.Instance.ManualModeIcon,
                Hint = Resources.ManualMode,
                Caption = Resources.ManualMode
            };

            CommandNextDifference = new DelegateCommand(() =>
            {
                // SetCurrentPosition adds one to the executor's index before raising the event.
                SetCurrentPosition(_compareExecutor.ShiftToDifference(1));
            }, CanExecuteShiftMethod)
            {
                Icon = Icons.Instance.NextDifferenceIcon,
                Hint = Resources.NextDifference,
                Caption = Resources.NextDifference
            };

            CommandPreviousDifference = new DelegateCommand(() =>
            {
                SetCurrentPosition(_compareExecutor.ShiftToDifference(-1));
            }, CanExecuteShiftMethod)
            {
                Icon = Icons.Instance.PreviousDifferenceIcon,
                Hint = Resources.PreviousDifference,
                Caption = Resources.PreviousDifference
            };

            CommandGoToDifference = new DelegateCommand<string>((s) =>
            {
                // An unparsable string leaves position at 0, so GoToDifference receives -1; "3"
                // goes to index 2.
                int.TryParse(s, out var position);
                _compareExecutor.GoToDifference(position - 1);
            }, CanExecuteGoToDifference);
        }

        private void ResetAreaOnModeChange()
        {
            if (IsAreaChecked)
            {
                Reset();
            }
        }

        /// <summary>
        /// The executor calls are null-conditional here only; with no executor, just the flag
        /// flips.
        /// </summary>
        private void ToggleCompareByPages()
        {
            IsByPages = !IsByPages;
            if (IsByPages)
            {
                _compareExecutor?.SynchronizeCompareByPages();
            }
            else
            {
                _compareExecutor?.RemoveCompareByPages();
            }
        }

        private void SetCurrentPosition(int position)
        {
            ChangeCurrentPosition?.Invoke(this, new CurrentPositionEventArgs(position + 1));
        }

        private bool CanExecuteShiftMethod()
        {
            return _compareResult == CompareResult.Different;
        }

        private bool CanExecuteGoToDifference(string arg)
        {
            return _compareResult == CompareResult.Different;
        }

        /// <summary>
        /// The next, previous and go-to commands are re-queried, since all three read the same
        /// field.
        /// </summary>
        public void RaiseCommandsCanExecute(CompareResult compareResult)
        {
            _compareResult = compareResult;
            CommandNextDifference.RaiseCanExecuteChanged();
            CommandPreviousDifference.RaiseCanExecuteChanged();
            CommandGoToDifference.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only the two absolute results show a message; Different, Error and any other value hide
        /// it and clear the text.
        /// </summary>
        public void SetInfo(CompareResult compareResult)
        {
            switch (compareResult)
            {
                case CompareResult.AbsolutelyDifferent:
                    InfoText = Resources.CompareAbsolutelyDiffrent;
                    IsInfoVisible = true;
                    break;
                case CompareResult.Identical:
                    InfoText = Resources.CompareAbsolutelyIdentical;
                    IsInfoVisible = true;
                    break;
                default:
                    InfoText = string.Empty;
                    IsInfoVisible = false;
                    break;
            }
        }

        #region FieldSettings

        /// <summary>
        /// No equality check: assigning the same value still starts the timer and notifies. The
        /// toolbar button is kept in step once it has been assigned.
        /// </summary>
        [SerializableSetting(Version = 2)]
        public bool IsText
        {
            get { return _isText; }
            set
            {
                _isText = value;

                TextToggleButton?.WithIsChecked(value);

                _saveSettingsTimer?.Start();
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Unlike the other flags, an unchanged value returns early without scheduling a restart.
        /// </summary>
        [SerializableSetting(Version = 2)]
        public bool IsOverlay
        {
            get { return _isOverlay; }
            set
            {
                if (value == _isOverlay) return;
                _isOverlay = value;

                OverlayToggleButton?.WithIsChecked(value);

                _saveSettingsTimer?.Start();
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Only switching page comparison off starts the timer; switching it on is followed by
        /// SynchronizeCompareByPages in ToggleCompareByPages.
        /// </summary>
        [SerializableSetting]
        public bool IsByPages
        {
            get { return _isByPages; }
            set
            {
                _isByPages = value;

                if (!value)
                {
                    _saveSettingsTimer?.Start();
                }

                NotifyOfPropertyChange();
            }
        }

        [SerializableSetting]
        public bool IsManual
        {
            get { return _isManual; }
            set
            {
                _isManual = value;

                ManualToggleButton?.WithIsChecked(value);

                _saveSettingsTimer?.Start();
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region FieldNotSave

        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Set to true in the constructor; it raises no change notification.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool IsInfoVisible
        {
            get { return _isInfoVisible; }
            set
            {
                _isInfoVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsAutoEnabled
        {
            get { return _isAutoEnabled; }
            set
            {
                _isAutoEnabled = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not saved as a setting; it mirrors onto the draw button when one is assigned.
        /// </summary>
        public bool IsAreaChecked
        {
            get { return _isAreaChecked; }
            set
            {
                _isAreaChecked = value;

                DrawAreaToggleButton?.WithIsChecked(_isAreaChecked);

                NotifyOfPropertyChange();
            }
        }

        public DelegateCommand DrawCommand { get; private set; }
        /// <summary>
        /// Assigned from outside; Draw executes it directly, so it must be set before area drawing
        /// is switched on.
        /// </summary>
        public DelegateCommand DrawCompareRectCommand { get; set; }
        public DelegateCommand CommandOverlayMode { get; private set; }
        public DelegateCommand CommandTextMode { get; private set; }
        public DelegateCommand CommandManualMode { get; private set; }
        public DelegateCommand CommandCompareByPages { get; private set; }
        public DelegateCommand CommandNextDifference { get; private set; }
        public DelegateCommand CommandPreviousDifference { get; private set; }
        public DelegateCommand<string> CommandGoToDifference { get; private set; }
        /// <summary>
        /// The button builders are assigned after construction; until then the setters skip
        /// updating them.
        /// </summary>
        public IToolbarToggleButtonItemBuilder DrawAreaToggleButton { get; set; }
        public IToolbarToggleButtonItemBuilder TextToggleButton { get; set; }
        public IToolbarToggleButtonItemBuilder OverlayToggleButton { get; set; }
        public IToolbarToggleButtonItemBuilder ManualToggleButton { get; set; }

        #endregion  

        public void RestartCompare()
        {
            _compareExecutor.RestartCompare();
        }

        /// <summary>
        /// Clears the area flag and the info message and removes drawn rectangles, but does not
        /// restart the compare.
        /// </summary>
        public void Reset()
        {
            IsAreaChecked = false;
            IsInfoVisible = false;
            InfoText = string.Empty;
            _compareExecutor.RemoveCompareRects();
        }

        /// <summary>
        /// Turning the area on starts area creation and runs DrawCompareRectCommand; turning it off
        /// clears it and restarts the compare at once, without the timer.
        /// </summary>
        private void Draw()
        {
            IsAreaChecked = !IsAreaChecked;
            if (IsAreaChecked)
            {
                _compareExecutor.StartAreaCreate();
                DrawCompareRectCommand.Execute();
            }
            else
            {
                Reset();
                _compareExecutor.RestartCompare();
            }
        }

        private void SaveSettingsTimerOnElapsed(object s, ElapsedEventArgs e)
        {
            _dispatcher.BeginInvoke(() => _compareExecutor.RestartCompare());
        }

        public void Save()
        {
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Name that identifies this object's settings to the serializer.
        /// </summary>
        public string UniqueName => "CompareSettingsPanelModel";

        /// <summary>
        /// Only IsText is given a default value here.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["IsText"] = true;
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }

    /// <summary>
    /// The position is one-based, since SetCurrentPosition adds one before raising.
    /// </summary>
    public class CurrentPositionEventArgs : EventArgs
    {
        public int Position { get; private set; }

        public CurrentPositionEventArgs(int position)
        {
            Position = position;
        }
    }
}
