// Stand-in for Xceed.Wpf.AvalonDock.DockingManager and its controls: it holds the layout, the
// active content (with ActiveContentChanged), closes documents through DocumentClosing (which may
// cancel) and DocumentClosed, and gives a document's layout item (its activate command). The
// program's build adds OnPushAddButton, raised by the tab strip's add button (a template part
// not stood in) with the pane it belongs to. Docking, floating windows and the navigator window are drawn by the library's
// templates, which are not stood in: nothing floats here and the navigator shows nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    public class DocumentClosingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    public class AddTabEventArgs : EventArgs
    {
        public AddTabEventArgs(LayoutDocumentPane layoutDocumentPane)
        {
            LayoutDocumentPane = layoutDocumentPane;
        }

        public LayoutDocumentPane LayoutDocumentPane { get; }
    }

    [ContentProperty(nameof(Layout))]
    public class DockingManager : Control
    {
        private LayoutRoot _layout;
        private object _activeContent;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public event EventHandler ActiveContentChanged;

        public event EventHandler<AddTabEventArgs> OnPushAddButton;

        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                if (_layout != null)
                    _layout.Manager = null;
                _layout = value;
                if (_layout != null)
                    _layout.Manager = this;
            }
        }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => Enumerable.Empty<LayoutFloatingWindowControl>();

        /// <summary>
        /// The active layout content; the others stop being active.
        /// </summary>
        public object ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (ReferenceEquals(_activeContent, value))
                    return;
                _activeContent = value;
                if (Layout != null)
                    foreach (var content in Layout.Descendents().OfType<LayoutContent>())
                        content.IsActive = ReferenceEquals(content, value);
                ActiveContentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public LayoutItem GetLayoutItemFromModel(LayoutContent content)
        {
            return content == null ? null : new LayoutItem(this, content);
        }

        public void ShowNavigatorWindow()
        {
        }

        internal void CloseDocument(LayoutDocument document)
        {
            var closing = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, closing);
            if (closing.Cancel)
                return;

            document.RemoveFromParent();
            if (ReferenceEquals(ActiveContent, document))
                ActiveContent = null;
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// The docking manager's view of one layout content.
    /// </summary>
    public class LayoutItem
    {
        internal LayoutItem(DockingManager manager, LayoutContent model)
        {
            ActivateCommand = new ActivateLayoutItemCommand(manager, model);
        }

        public ICommand ActivateCommand { get; }

        private class ActivateLayoutItemCommand : ICommand
        {
            private readonly DockingManager _manager;
            private readonly LayoutContent _model;

            public ActivateLayoutItemCommand(DockingManager manager, LayoutContent model)
            {
                _manager = manager;
                _model = model;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                _manager.ActiveContent = _model;
            }
        }
    }

    public abstract class LayoutFloatingWindowControl : Window
    {
        protected LayoutFloatingWindowControl(ILayoutElement model)
        {
            Model = model;
        }

        public ILayoutElement Model { get; }
    }

    public class LayoutDocumentFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutDocumentFloatingWindowControl(LayoutDocumentFloatingWindow model)
            : base(model)
        {
        }
    }
}
