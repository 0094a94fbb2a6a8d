/*
 * Wraps an IDataObject as a node in a checkable, sorted tree for picking search sets. Child nodes
 * are fetched lazily through the repository the first time a non-root node is expanded, and each
 * child gets the same repository, dialog service and type provider. The checked state is mirrored
 * into the type provider's selection set, so the provider, not the tree, holds the selection. Root
 * nodes are filled from outside through AddItem rather than loaded.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
  public class SearchSetSelectionItem : PropertyChangedBase, ISearchSetSelectionItem
  {
    protected readonly IObjectsRepository _repository;
    protected readonly IDialogService _dialogService;
    /// <summary>
    /// Children are kept sorted by SearchSetSelectionComparer, and the collection is given this
    /// node as its owner.
    /// </summary>
    protected readonly SortedTreeNodesCollection<SearchSetSelectionItem> _children;

    private ISearchSetTypeProvider _typeProvider;
    private bool _isVisible = true;
    private string _name = string.Empty;
    private bool _hashChildren;
    /// <summary>
    /// Set only after a lazy load has finished; while false, expanding a non-root node starts
    /// another load.
    /// </summary>
    private bool _isLoaded;
    private bool _showChildren;
    private bool _isSelected;
    private bool _isChecked;

    public SearchSetSelectionItem(IDataObject dataObject, IObjectsRepository repository, IDialogService dialogService,
   ISearchSetTypeProvider typeProvider)
    {
      Source = dataObject;
      _repository = repository;
      _typeProvider = typeProvider;
      _dialogService = dialogService;
      _children = new SortedTreeNodesCollection<SearchSetSelectionItem>(this, SearchSetSelectionComparer.Instance);
      // Update runs before the null check, so a null data object leaves Name and Source null.
      Update(dataObject);
      if (dataObject != null)
      {
        // Only objects of the search-folder type report children or show an expander; other types
        // show neither, even when their Children list is not empty.
        HasChildren = dataObject.Type.Id == typeProvider.GetSearchFolderType() &&
              dataObject.Children.Any();
        ShowExpander = dataObject.Type.Id == typeProvider.GetSearchFolderType();
        NotifyOfAllPropertiesChanged();
      }
    }

    public virtual bool IsRoot { get; set; }

    ITreeNodesCollection<ITreeNode> ITreeNode.Children => _children;

    public IEnumerable<SearchSetSelectionItem> Children => _children;

    public ISearchSetTypeProvider SearchSetTypeProvider => _typeProvider;

    public bool HasChildren
    {
      get { return _hashChildren; }
      set
      {
        _hashChildren = value;
        NotifyOfPropertyChange(nameof(HasChildren));
      }
    }

    public bool IsChecked
    {
      get
      {
        return _isChecked;
      }
      // Checking writes to the selection set in the type provider; selecting only keeps the set
      // in line with the checked state.
      set
      {
        _isChecked = value;
        if (_isChecked)
        {
          _typeProvider.AddSelectionId(Source);
        }
        else
        {
          _typeProvider.RemoveSelectionId(Source);
        }
        NotifyOfPropertyChange(nameof(IsChecked));
      }
    }

    public ITreeNode Parent { get; set; }

    public bool ShowChildren
    {
      get { return _showChildren; }
      set
      {
        // Setting the same value returns early, so it neither reloads nor raises a notification.
        if (value == ShowChildren)
          return;

        _showChildren = value;

        // Root nodes never load lazily. For other nodes, the first expand starts an async void
        // load that is not awaited here.
        if (!IsRoot && !_isLoaded)
        {
          LoadDirectoryAsync(Source);
        }

        // When a node is expanded before it has loaded, the notification is left to
        // LoadDirectoryAsync, which raises it once the children are added; collapsing, or
        // expanding a node that has already loaded, notifies at once.
        if (!_showChildren || _isLoaded)
        {
          NotifyOfPropertyChange(nameof(ShowChildren));
        }
      }
    }

    public bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        _isVisible = value;
        NotifyOfPropertyChange(nameof(IsVisible));
        (Parent as SearchSetSelectionItem)?.NotifyOfPropertyChange(nameof(ShowChildren));
      }
    }

    public bool IsSelectedVm
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        if (_isChecked)
        {
          _typeProvider.AddSelectionId(Source);
        }
        else
        {
          _typeProvider.RemoveSelectionId(Source);
        }
        NotifyOfPropertyChange(nameof(IsSelectedVm));
      }
    }

    public bool ShowExpander { get; set; } = true;

    public bool CanBeChecked => true;

    public event EventHandler SortPropertyChanged;

    public bool IsLoading { get; }

    public bool IsHighlighted { get; set; }

    /// <summary>
    /// Converts the creation time to local time; null when there is no source.
    /// </summary>
    public DateTime? Date => Source?.Created.ToLocalTime();

    public IDataObject Source { get; private set; }

    public SearchSetsTab.ISearchSetsBrowserCommandSource SearchSetsBrowserCommandSource { get; }

    /// <summary>
    /// Built from the type's SvgIcon bytes; reading it needs a non-null Source.
    /// </summary>
    public ImageSource Icon => ByteImageConverter.Convert(Source.Type.SvgIcon);

    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        NotifyOfPropertyChange("Name");
      }
    }

    /// <summary>
    /// Adds a child directly, with no repository load, and raises SortPropertyChanged so listeners
    /// can react to the new entry.
    /// </summary>
    public void AddItem(SearchSetSelectionItem item)
    {
      _children.Add(item);
      NotifyOfPropertyChange(nameof(HasChildren));
      SortPropertyChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true when the display name differs from the current Name, for example "A" then "B"
    /// gives true, and "B" again gives false; Source is replaced either way.
    /// </summary>
    public bool Update(IDataObject dataObject)
    {
      var result = !string.Equals(this.Name, dataObject?.DisplayName);

      this.Name = dataObject?.DisplayName;
      Source = dataObject;
      return result;
    }

    /// <summary>
    /// Adds the children, raises ShowChildren, then recomputes HasChildren from the children
    /// actually added, and only then marks the node as loaded.
    /// </summary>
    protected async void LoadDirectoryAsync(IDataObject source)
    {
      if (source == null)
        return;

      await AddChildren(source.Children);
      NotifyOfPropertyChange(nameof(ShowChildren));
      HasChildren = Children.Any();
      _isLoaded = true;
    }

    /// <summary>
    /// An empty id collection returns before the repository is queried; otherwise every id is
    /// fetched in one call on the dialog service's dispatcher.
    /// </summary>
    private async Task AddChildren(ICollection<Guid> children)
    {
      if (!children.Any())
        return;
      var objects = await _repository.GetObjectsAsync(children.ToArray(), _dialogService.Dispatcher);
      foreach (var source in objects)
      {
        AddChildItem(new SearchSetSelectionItem(source, _repository, _dialogService, _typeProvider));
      }
    }

    private void AddChildItem(SearchSetSelectionItem item)
    {
      _children.Add(item);
      // Only Children is notified here; HasChildren is recomputed once, after all children are
      // added.
      NotifyOfPropertyChange(nameof(Children));
    }

    public override string ToString()
    {
      return this.Name;
    }
  }
}
