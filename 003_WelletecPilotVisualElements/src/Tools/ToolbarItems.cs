using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// A toolbar button as the toolbar stripe shows it; the builders set it up.
    /// </summary>
    public class ToolbarButtonItem : PropertyChangedBase, IToolbarButtonItem
    {
        private object _header;
        private ImageSource _icon;
        private ICommand _command;
        private object _commandParameter;
        private bool _isEnabled = true;
        private bool _showCaption;
        private object _hint;

        public ToolbarButtonItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public object Header
        {
            get { return _header; }
            set { Set(ref _header, value); }
        }

        public ImageSource Icon
        {
            get { return _icon; }
            set { Set(ref _icon, value); }
        }

        public ICommand Command
        {
            get { return _command; }
            set { Set(ref _command, value); }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set { Set(ref _commandParameter, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(ref _isEnabled, value); }
        }

        public bool ShowCaption
        {
            get { return _showCaption; }
            set { Set(ref _showCaption, value); }
        }

        public object Hint
        {
            get { return _hint; }
            set { Set(ref _hint, value); }
        }
    }

    /// <summary>
    /// A button that opens a submenu; the submenu is asked for anew each time it opens.
    /// </summary>
    public class ToolbarMenuButtonItem : ToolbarButtonItem, IToolbarMenuButtonItem
    {
        private double _captionMaxWidth = double.PositiveInfinity;
        private string _captionSuffix;

        public ToolbarMenuButtonItem(string name) : base(name)
        {
        }

        /// <summary>
        /// The widest the header may be shown (a longer one is cut); no limit unless set.
        /// </summary>
        public double CaptionMaxWidth
        {
            get { return _captionMaxWidth; }
            set { Set(ref _captionMaxWidth, value); }
        }

        /// <summary>
        /// Shown after the header, never cut (e.g. a count).
        /// </summary>
        public string CaptionSuffix
        {
            get { return _captionSuffix; }
            set { Set(ref _captionSuffix, value); }
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;

        /// <summary>
        /// The item builds itself too (as the chats toolbar sets it up): the header and icon set,
        /// the item returned.
        /// </summary>
        public ToolbarMenuButtonItem WithHeader(object header)
        {
            Header = header;
            return this;
        }

        public ToolbarMenuButtonItem WithIcon(ImageSource icon)
        {
            Icon = icon;
            return this;
        }

        /// <summary>
        /// Called by the view as the submenu opens: empties it and lets the subscribers fill it.
        /// </summary>
        public void RequestSubmenu()
        {
            Items.Clear();
            SubmenuRequested?.Invoke(this, new SubmenuRequestedEventArgs(new ToolbarBuilder(Items)));
        }
    }

    /// <summary>
    /// A button that runs its command on a click and opens a submenu from its arrow; the submenu
    /// is asked for anew each time it opens.
    /// </summary>
    public class ToolbarSplitButtonItem : ToolbarButtonItem, IToolbarSplitButtonItem
    {
        public ToolbarSplitButtonItem(string name) : base(name)
        {
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;

        /// <summary>
        /// Called by the view as the submenu opens: empties it and lets the subscribers fill it.
        /// </summary>
        public void RequestSubmenu()
        {
            Items.Clear();
            SubmenuRequested?.Invoke(this, new SubmenuRequestedEventArgs(new ToolbarBuilder(Items)));
        }
    }

    /// <summary>
    /// A button with a checked state, kept in step with its state command when it has one.
    /// </summary>
    public class ToolbarToggleButtonItem : ToolbarButtonItem, IToolbarToggleButtonItem
    {
        private bool _isChecked;
        private IToggleDelegateCommand _stateCommand;

        public ToolbarToggleButtonItem(string name) : base(name)
        {
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (!Set(ref _isChecked, value))
                {
                    return;
                }
                if (_stateCommand != null)
                {
                    _stateCommand.IsChecked = value;
                }
            }
        }

        public IToggleDelegateCommand StateCommand
        {
            get { return _stateCommand; }
            set
            {
                if (_stateCommand != null)
                {
                    _stateCommand.IsCheckedChanged -= OnStateCommandIsCheckedChanged;
                }
                _stateCommand = value;
                if (_stateCommand != null)
                {
                    _stateCommand.IsCheckedChanged += OnStateCommandIsCheckedChanged;
                    IsChecked = _stateCommand.IsChecked;
                }
            }
        }

        private void OnStateCommandIsCheckedChanged(object sender, EventArgs e)
        {
            IsChecked = _stateCommand.IsChecked;
        }
    }

    /// <summary>
    /// An input field of the toolbar (such as a page number), with the total it counts up to.
    /// </summary>
    public class ToolbarInputItem : ToolbarButtonItem, IToolbarInputItem
    {
        private int? _totalCount;
        private Brush _foreground;
        private int? _currentPosition;

        public ToolbarInputItem(string name) : base(name)
        {
        }

        public int? TotalCount
        {
            get { return _totalCount; }
            set { Set(ref _totalCount, value); }
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set { Set(ref _foreground, value); }
        }

        public int? CurrentPosition
        {
            get { return _currentPosition; }
            set { Set(ref _currentPosition, value); }
        }

        public void SetCurrentPosition(int position)
        {
            CurrentPosition = position;
        }

        public void SetTotalCount(int totalCount)
        {
            TotalCount = totalCount;
        }
    }

    /// <summary>
    /// A toolbar item that shows content (its header, such as the selected chat's title) rather
    /// than a command; it builds itself, as the menu button does.
    /// </summary>
    public class ToolbarContentItem : PropertyChangedBase, IToolbarContentItem
    {
        private object _header;

        public ToolbarContentItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsEnabled => true;

        public object Header
        {
            get { return _header; }
            set { Set(ref _header, value); }
        }

        public ToolbarContentItem WithHeader(object header)
        {
            Header = header;
            return this;
        }
    }
}
