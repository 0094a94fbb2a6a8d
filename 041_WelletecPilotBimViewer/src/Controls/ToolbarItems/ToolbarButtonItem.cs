/*
 * Bindable toolbar button model whose setters each raise a property change notification, so a
 * bound view updates when a value changes. The With methods form a fluent builder: each sets the
 * matching property through its setter and returns the same object, so the calls can be chained.
 * The state set here stays on the item; running the command is left to whatever binds to Command
 * and CommandParameter.
 */
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    public class ToolbarButtonItem :
        PropertyChangedBase, IToolbarButtonItem, IToolbarButtonItemBuilder
    {
        public ToolbarButtonItem(string name)
        {
            Name = name;
        }

        public object Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyOfPropertyChange();
            }
        }

        public object Hint
        {
            get { return _hint; }
            set
            {
                _hint = value;
                NotifyOfPropertyChange();
            }
        }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange();
            }
        }

        public ICommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// After storing the value, a DelegateCommand is told to re-check CanExecute against the
        /// new parameter; any other ICommand gets no such signal. Call order matters: if
        /// WithCommandParameter runs before WithCommand, Command is still null here and no re-check
        /// happens.
        /// </summary>
        public object CommandParameter
        {
            get { return _commandParameter; }
            set
            {
                _commandParameter = value;
                NotifyOfPropertyChange();
                if (Command is DelegateCommand command)
                {
                    command.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Nullable and settable only from this class or its subclasses; a null value is shown to
        /// IToolbarItem callers as enabled.
        /// </summary>
        public bool? IsEnabled
        {
            get { return _isEnabled; }
            protected set
            {
                _isEnabled = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Maps null to true, so only an explicit false disables the item for code that sees it as
        /// IToolbarItem.
        /// </summary>
        bool IToolbarItem.IsEnabled => IsEnabled ?? true;

        public bool ShowCaption
        {
            get => _showCaption;
            set
            {
                _showCaption = value;
                NotifyOfPropertyChange();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange();
            }
        }

        public IToolbarButtonItemBuilder WithCommand(ICommand command)
        {
            Command = command;
            return this;
        }

        public IToolbarButtonItemBuilder WithCommandParameter(object commandParameter)
        {
            CommandParameter = commandParameter;
            return this;
        }

        public IToolbarButtonItemBuilder WithHeader(object header)
        {
            Header = header;
            return this;
        }

        public IToolbarButtonItemBuilder WithIcon(ImageSource icon)
        {
            Icon = icon;
            return this;
        }
        
        /// <summary>
        /// The one public way to change IsEnabled, since its setter is protected.
        /// </summary>
        public IToolbarButtonItemBuilder WithIsEnabled(bool value)
        {
            IsEnabled = value;
            return this;
        }

        public IToolbarButtonItemBuilder WithHint(object hint)
        {
            Hint = hint;
            return this;
        }   
        public IToolbarButtonItemBuilder WithShowCaption(bool value)
        {
            ShowCaption =value;
            return this;
        }


        private string _name;
        private object _header;
        private object _hint;
        private ImageSource _icon;
        private ICommand _command;
        private object _commandParameter;
        /// <summary>
        /// Starts enabled, and the caption starts shown.
        /// </summary>
        private bool? _isEnabled = true;
        private bool _showCaption = true;
    }

}
