/*
 * Adapts a toolbar button builder to the plugin toolbar interface: each setter stores its value
 * locally and forwards it to the builder, and title and tooltip also reach the current command.
 * When the builder is a ToolbarButtonItem, the constructor first copies its command, caption, hint
 * and flags, so the getters start from the builder's state. Enabled-state changes raise
 * CanExecuteChanged through the dispatcher.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarCommandItem : IToolbarCommandItem
    {
        private readonly IToolbarButtonItemBuilder _itemBuilder;
        private readonly IContextThreadDispatcher _dispatcher;
        private string _title;
        private bool _isEnabled;
        private bool _isTitleVisible;
        private string _tooltip;

        public PluginToolbarCommandItem(string id, IToolbarButtonItemBuilder itemBuilder, IContextThreadDispatcher dispatcher)
        {
            _itemBuilder = itemBuilder;
            _dispatcher = dispatcher;
            Id = id;
            InitItem();
        }

        private void InitItem()
        {
            // Other builder types leave Command null and every field at its default, so IsEnabled
            // then reads false.
            if (_itemBuilder is ToolbarButtonItem builderState)
            {
                // A command of any type other than DelegateCommand yields null here, so Title and
                // Tooltip then update only the builder.
                Command = builderState.Command as DelegateCommand;
                _title = Command?.Caption;
                // A null IsEnabled on the builder counts as false.
                _isEnabled = builderState.IsEnabled.GetValueOrDefault();
                _isTitleVisible = builderState.ShowCaption;
                _tooltip = Command?.Hint;
            }
        }

        protected DelegateCommand Command { get; set; }
        public string Id { get; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                _itemBuilder.WithHeader(_title);
                if (Command != null)
                {
                    Command.Caption = _title;
                }
            }
        }

        public byte[] Icon
        {
            // Icon is write-only; the bytes are converted to an image before they reach the
            // builder.
            set => _itemBuilder.WithIcon(ByteImageConverter.Convert(value));
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Setting the same value does nothing, so there is no redundant builder update or
                // dispatcher call.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    _itemBuilder.WithIsEnabled(_isEnabled);
                    // Если во внешнем коде ПИЛОТа другие потоки, например дравер, 
                    // то вызываем обновление элементов в потоке контекста Xbim
                    _dispatcher.BeginInvoke(() =>
                        {
                            // Re-evaluates the command's can-execute predicate, such as the
                            // IsEnabled check that the button subclass builds.
                            Command?.RaiseCanExecuteChanged();
                        },
                        System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
        }

        public bool IsTitleVisible
        {
            get => _isTitleVisible;
            set
            {
                _isTitleVisible = value;
                _itemBuilder.WithShowCaption(_isTitleVisible);
            }
        }

        public string Tooltip
        {
            get => _tooltip;
            set
            {
                _tooltip = value;
                _itemBuilder.WithHint(_tooltip);
                if (Command != null)
                {
                    Command.Hint = _tooltip;
                }
            }
        }
    }
}
