// Stand-in for Xceed.Wpf.AvalonDock.Layout: the layout tree a DockingManager shows (root, panel,
// document pane group, document panes, documents). Each element knows its parent; a container
// raises ChildrenCollectionChanged when its children change; a content knows whether it is the
// active and the selected one of its pane. Closing a document goes through its docking manager's
// DocumentClosing/DocumentClosed. LayoutDocument.Version is the program's own addition.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/avalondock", "avalonDock")]

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }

        ILayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
    }

    public interface ILayoutRoot
    {
        DockingManager Manager { get; }
    }

    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    public interface ILayoutDocumentPane : ILayoutPanelElement, ILayoutContainer
    {
    }

    public abstract class LayoutElement : DependencyObject, ILayoutElement, INotifyPropertyChanged
    {
        private ILayoutContainer _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public ILayoutContainer Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                    return;
                _parent = value;
                RaisePropertyChanged(nameof(Parent));
            }
        }

        public ILayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as ILayoutRoot;
            }
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A container whose children take it as their parent.
    /// </summary>
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        protected LayoutGroup()
        {
            Children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public event EventHandler ChildrenCollectionChanged;

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var element in e.OldItems.OfType<LayoutElement>().Where(x => x.Parent == this))
                    element.Parent = null;
            if (e.NewItems != null)
                foreach (var element in e.NewItems.OfType<LayoutElement>())
                    element.Parent = this;
            OnChildrenChanged();
            ChildrenCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnChildrenChanged()
        {
        }
    }

    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement, ILayoutRoot, ILayoutContainer
    {
        private LayoutPanel _rootPanel;

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel != null)
                    _rootPanel.Parent = null;
                _rootPanel = value;
                if (_rootPanel != null)
                    _rootPanel.Parent = this;
            }
        }

        public DockingManager Manager { get; internal set; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get { return RootPanel != null ? new ILayoutElement[] { RootPanel } : new ILayoutElement[0]; }
        }
    }

    [ContentProperty(nameof(Children))]
    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPaneGroup : LayoutGroup<ILayoutDocumentPane>, ILayoutPanelElement
    {
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>, ILayoutDocumentPane
    {
        /// <summary>
        /// The child shown in the pane: the selected one, else the first.
        /// </summary>
        public LayoutContent SelectedContent => Children.FirstOrDefault(x => x.IsSelected) ?? Children.FirstOrDefault();

        protected override void OnChildrenChanged()
        {
            if (Children.Count > 0 && !Children.Any(x => x.IsSelected))
                Children[0].IsSelected = true;
        }
    }

    [ContentProperty(nameof(Content))]
    public abstract class LayoutContent : LayoutElement
    {
        private string _title;
        private object _content;
        private bool _isSelected;
        private bool _isActive;
        private ImageSource _iconSource;

        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public object Content
        {
            get { return _content; }
            set { _content = value; RaisePropertyChanged(nameof(Content)); }
        }

        public ImageSource IconSource
        {
            get { return _iconSource; }
            set { _iconSource = value; RaisePropertyChanged(nameof(IconSource)); }
        }

        public bool CanClose { get; set; } = true;

        public bool CanFloat { get; set; } = true;

        public DateTime? LastActivationTimeStamp { get; private set; }

        /// <summary>
        /// The shown content of its pane; selecting it deselects its siblings.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                if (value && Parent is LayoutDocumentPane pane)
                    foreach (var sibling in pane.Children.Where(x => x != this))
                        sibling.IsSelected = false;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The active content of the docking manager; activating it selects it and makes it the
        /// manager's ActiveContent.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                if (value)
                {
                    IsSelected = true;
                    LastActivationTimeStamp = DateTime.Now;
                    var manager = Root?.Manager;
                    if (manager != null)
                        manager.ActiveContent = this;
                }
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Closes it through its docking manager (which may cancel), or takes it out of its pane.
        /// </summary>
        public void Close()
        {
            var manager = Root?.Manager;
            if (manager != null && this is LayoutDocument document)
            {
                manager.CloseDocument(document);
                return;
            }

            RemoveFromParent();
        }

        internal void RemoveFromParent()
        {
            if (Parent is LayoutDocumentPane pane)
                pane.Children.Remove(this);
            IsActive = false;
        }
    }

    public class LayoutDocument : LayoutContent
    {
        public string Version { get; set; }
    }

    /// <summary>
    /// A document dragged out of the panes into a window of its own.
    /// </summary>
    public class LayoutDocumentFloatingWindow : LayoutElement
    {
        public LayoutDocument RootDocument { get; set; }
    }

    public static class LayoutExtensions
    {
        /// <summary>
        /// Every element below this one, depth first.
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (!(element is ILayoutContainer container))
                yield break;

            foreach (var child in container.Children.ToList())
            {
                yield return child;
                foreach (var descendent in child.Descendents())
                    yield return descendent;
            }
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Saves and restores a docking manager's layout as XML in the library; the client names its
    /// namespace but keeps its tabs' state itself, so nothing of it is called.
    /// </summary>
    public class XmlLayoutSerializer
    {
    }
}
