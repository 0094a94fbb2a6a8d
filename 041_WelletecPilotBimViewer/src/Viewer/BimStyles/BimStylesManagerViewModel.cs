/*
 * Keeps the set of display styles for one coordination model and applies them to the model viewer.
 * Each style maps saved search objects to a color and a hidden flag. Applying a setting runs its
 * search through the model search service, then colors the matching nodes in the render viewer or
 * disables them in the objects tree. SetStyleInterfaces must run before InitializeStylesAsync,
 * which walks the style folders, builds BimStyle objects and restores the ordered list of applied
 * styles. SubscribeChanges then reacts to repository updates of each style and folder.
 * SaveSettings copies the applied order into StylesSettings for the settings serializer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.Common;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;
using ISupportSettingsSerialization = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.ISupportSettingsSerialization;
using SerializableSettingAttribute = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.SerializableSettingAttribute;
using SettingsSerializer = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.SettingsSerializer;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.SDK.Automation;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Prism.Commands;
using ThemeIcons = Welletec.Pilot.Theme.Icons;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesManagerViewModel: PropertyChangedBase, IBimStylesHolder, ISupportSettingsSerialization, IDisposable
    {
        private readonly ISearchSetSerializer _searchSetSerializer;
        private readonly IObjectsRepository _repository;
        private readonly IDialogService _dialogService;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IMainViewModel _mainViewmodel;
        /// <summary>
        /// One repository subscription per style id; ProcessStyle disposes and removes the entry
        /// when the style is deleted, recycled or forbidden.
        /// </summary>
        private readonly Dictionary<Guid, IDisposable> _stylesSubscriptions = new Dictionary<Guid, IDisposable>();
        private readonly Dictionary<Guid, IDisposable> _stylesFoldersSubscriptions = new Dictionary<Guid, IDisposable>();
        /// <summary>
        /// Folder snapshots keyed by id; ProcessStyleFolder diffs a new snapshot's children against
        /// the stored one to find newly added styles and folders.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IDataObject> _styleFolders = new ConcurrentDictionary<Guid, IDataObject>();
        /// <summary>
        /// Every known style by id, applied or not; filled by CreateStyle, CreateEmptyStyle,
        /// InitializeStylesAsync and ProcessStyle.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, BimStyle> _styles = new ConcurrentDictionary<Guid, BimStyle>();
        private IBimStylesTypeProvider _typeProvider;
        private IBrowserCommandSource _browserCommandSource;
        private IModelSearchService _modelSearchService;
        private DelegateCommand _orderUpCommand;
        private DelegateCommand _orderDownCommand;
        private DelegateCommand _disableStylesFromOrderCommand;
        private BimStyle _selectedOrderStyle;
        /// <summary>
        /// Ordered applied styles; when several styles match the same node, later entries win in
        /// StyleStateAsync, and this order is what gets persisted.
        /// </summary>
        private ObservableCollection<BimStyle> _appliedStyles = new ObservableCollection<BimStyle>();

        /// <summary>
        /// Stays Guid.Empty until InitializeStylesAsync assigns the model's id.
        /// </summary>
        public Guid CoordinationModelId { get; protected set; } = Guid.Empty;

        public ObservableCollection<BimStyle> ApplyedStyles 
        { 
            get => _appliedStyles; 
            set
            {
                _appliedStyles = value;
                NotifyOfPropertyChange(nameof(ApplyedStyles)); 
            } 
        } 
        /// <summary>
        /// Re-evaluates the commands because disable, up and down all depend on the selection and
        /// its index in ApplyedStyles.
        /// </summary>
        public BimStyle SelectedOrderStyle 
        { 
            get => _selectedOrderStyle; 
            set
            {
                _selectedOrderStyle = value;
                InvalidateCommands();
                NotifyOfPropertyChange(nameof(SelectedOrderStyle));
            }
        }

        public ObservableCollection<IToolbarItem> ToolbarOrderItems { get; } = new ObservableCollection<IToolbarItem>();

        /// <summary>
        /// The dialog service's dispatcher is passed to every repository fetch. Commands are
        /// created before the toolbar because InitOderToolbar binds them.
        /// </summary>
        public BimStylesManagerViewModel(IObjectsRepository repository, IDialogService dialogService, IMainViewModel mainViewmodel, string uniqueName)
        {
            UniqueName = uniqueName;
            _repository = repository;
            _dialogService = dialogService;
            _dispatcher = dialogService.Dispatcher;
            _mainViewmodel = mainViewmodel;
            _searchSetSerializer = new SearchSetSerializer();

            InitCommands();
            InitOderToolbar();
        }

        /// <summary>
        /// Settings key; InitializeStylesAsync appends an underscore and the model id, so each
        /// coordination model keeps its own saved style list.
        /// </summary>
        public string UniqueName { get; protected set; }
        
        /// <summary>
        /// Persisted ids of applied styles in order; null means nothing was restored, which makes
        /// initialization fall back to each style's own active state.
        /// </summary>
        [SerializableSetting]
        public List<Guid> StylesSettings { get; set; }

        /// <summary>
        /// Restore runs after UniqueName gets the model suffix, so it reads this model's list.
        /// Example: saved [B, A] with styles A, B and C, where C's source is active: C becomes
        /// inactive and ApplyedStyles is [B, A]. Nothing is rendered here.
        /// </summary>
        public async Task InitializeStylesAsync(IDataObject coordinationModel, IModelSearchService modelSearchService)
        {
            _modelSearchService = modelSearchService;
            CoordinationModelId = coordinationModel.Id;
            UniqueName += $"_{CoordinationModelId}";

            SettingsSerializer.Current.Restore(this);

            IDataObject coordinationDataObject = await _repository.GetObjectAsync(CoordinationModelId, _dispatcher);
            IDataObject[] stylesSourcesObjects = await GetCoordinationModelStylesAsync(coordinationDataObject);

            List<BimStyle> bimStyles = stylesSourcesObjects.Select(x => CreateStyle(x, true)).ToList();

            var stylesSetting = StylesSettings != null ?  new HashSet<Guid>(StylesSettings) : new HashSet<Guid>();
            List<Guid> startActiveStyles = new List<Guid>();
            foreach (BimStyle style in bimStyles)
            {
                _styles[style.Id.Value] = style;
                // The source's active state is recorded before the saved list overrides it, so the
                // fallback branch below still sees the original state.
                if (style.IsActive)
                    startActiveStyles.Add(style.Id.Value);
                if (StylesSettings != null)
                    style.IsActive = stylesSetting.Contains(style.Id.Value);
            }

            if (StylesSettings != null)
            {
                // The saved order is kept, and ids whose style no longer exists are skipped.
                foreach (Guid id in StylesSettings)
                {
                    if (_styles.TryGetValue(id, out BimStyle style))
                    {
                        ApplyedStyles.Add(style);
                    }
                }
            }
            else
            {
                foreach (Guid id in startActiveStyles)
                {
                    if (_styles.TryGetValue(id, out BimStyle style))
                    {
                        ApplyedStyles.Add(style);
                    }
                }
            }
            // Writes the rebuilt list back, so ids that were skipped drop out of the saved
            // settings.
            SaveSettings();
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Computes the combined color and hidden flag per node without touching the viewer. Styles
        /// and settings are visited in order and assignment overwrites, so the last match wins: a
        /// node matched by red in the first style and blue in the second ends as blue.
        /// </summary>
        public async Task<Dictionary<IfcNodeId, (ColorS, bool)>> StyleStateAsync()
        {
            Dictionary<IfcNodeId, (ColorS, bool)> styleState = new Dictionary<IfcNodeId, (ColorS, bool)>();
            // ToList snapshots both collections so the awaits below can't invalidate an
            // enumeration if a collection changes meanwhile.
            foreach (BimStyle style in ApplyedStyles.ToList())
            {
                if (!style.IsActive)
                    continue;
                foreach (KeyValuePair<Guid, (ColorS, bool)> search in style.StyleSettings.ToList())
                {
                    IDataObject dataObject = await _repository.GetObjectAsync(search.Key, _dispatcher);
                    // Search objects without a request attribute contribute nothing.
                    if (!dataObject.Attributes.TryGetValue(AttributeNames.SearchRequest, out object stateStr))
                        continue;
                    SearchSetState state = _searchSetSerializer.DeserializeFromJson(stateStr.ToString());
                    // int.MaxValue as the result limit, so every match is returned.
                    IEnumerable<IfcNodeId> ids = _modelSearchService.Search(state, int.MaxValue).Select(x => new IfcNodeId(x.ElementId, x.ModelPartId)).ToList();
                    foreach (IfcNodeId ifcNodeId in ids)
                    {
                        styleState[ifcNodeId] = (search.Value.Item1, search.Value.Item2);
                    }
                }
            }

            return styleState;
        }

        
        /// <summary>
        /// Registers the new style under its source id, replacing any earlier instance with that
        /// id; subscribe is passed straight to BimStyle.
        /// </summary>
        public BimStyle CreateStyle(IDataObject source, bool subscribe)
        {
            BimStyle style = new BimStyle(source, _repository, _dialogService, _browserCommandSource, this, subscribe);
            _styles[source.Id] = style;
            return style;
        }

        /// <summary>
        /// Needs SetStyleInterfaces first, because the default name comes from the type provider.
        /// </summary>
        public BimStyle CreateEmptyStyle(Guid guid, Guid directoryId)
        {
            BimStyle style = new BimStyle(_repository, _dialogService, _browserCommandSource, this) {Name = _typeProvider.GetItemDefaultName(), Id = guid, ParentId = directoryId};
            _styles[guid] = style;
            return style;
        }

        public BimStyle GetStyle(Guid id)
        {
            if (_styles.TryGetValue(id, out BimStyle style))
                return style;
            return null;
        }

        /// <summary>
        /// Both values are used by every BimStyle created later and by the folder walk, so this
        /// call comes before InitializeStylesAsync.
        /// </summary>
        public void SetStyleInterfaces(IBimStylesTypeProvider typeProvider, IBrowserCommandSource browserCommandSource)
        {
            _typeProvider = typeProvider;
            _browserCommandSource = browserCommandSource;
        }

        /// <summary>
        /// Initializes the type provider with a fresh copy of the model, then subscribes every
        /// style and folder found so far that has no subscription yet. Calling it again only adds
        /// subscriptions for ids that appeared since.
        /// </summary>
        public async Task SubscribeChanges(IDataObject coordinationModel, CancellationToken ct)
        {
            IDataObject coordinationDataObject = await _repository.GetObjectAsync(coordinationModel.Id, _dispatcher);
            await _typeProvider.InitializeAsync(coordinationDataObject, ct);
            foreach (KeyValuePair<Guid, BimStyle> pair in _styles)
            {
                if (_stylesSubscriptions.ContainsKey(pair.Key))
                    continue;
                SubscribeForUpdatesStyle(pair.Key, ProcessStyle);
            }
            foreach (KeyValuePair<Guid, IDataObject> pair in _styleFolders)
            {
                if (_stylesFoldersSubscriptions.ContainsKey(pair.Key))
                    continue;
                SubscribeForUpdatesFolder(pair.Key, ProcessStyleFolder);
            }
        }

        /// <summary>
        /// Keeps at most one subscription per style id, because the ContainsKey check comes before
        /// Add.
        /// </summary>
        private void SubscribeForUpdatesStyle(Guid id, Action<IDataObject> action)
        {
            if (_stylesSubscriptions.ContainsKey(id))
                return;

            IDisposable disposable = SubscribeCore(id, action);
            _stylesSubscriptions.Add(id, disposable);
        }

        private void SubscribeForUpdatesFolder(Guid id, Action<IDataObject> action)
        {
            if (_stylesFoldersSubscriptions.ContainsKey(id))
                return;

            IDisposable disposable = SubscribeCore(id, action);
            _stylesFoldersSubscriptions.Add(id, disposable);
        }

        /// <summary>
        /// Only loaded, synchronized snapshots reach the handler; intermediate repository states
        /// are filtered out.
        /// </summary>
        private IDisposable SubscribeCore(Guid id, Action<IDataObject> action)
        {
            return _repository.SubscribeObjects(new[] { id }).Where(x => x.State == DataState.Loaded && x.SynchronizationState == SynchronizationState.Synchronized).Subscribe(action);
        }

        /// <summary>
        /// Repository callback. A deleted, recycled or forbidden style loses its subscription and
        /// registry entry; if it was active, its settings are undone and the list saved. Any other
        /// snapshot is compared with the stored style so only changes are re-applied.
        /// </summary>
        private async void ProcessStyle(IDataObject dataObject)
        {
            BimStyle style;
            if (dataObject.ObjectStateInfo.State == ObjectState.DeletedPermanently || dataObject.ObjectStateInfo.State == ObjectState.InRecycleBin || dataObject.IsForbidden())
            {
                if (_stylesSubscriptions.TryGetValue(dataObject.Id, out var subscription))
                {
                    subscription.Dispose();
                    _stylesSubscriptions.Remove(dataObject.Id);
                    _styles.TryRemove(dataObject.Id, out style);
                    if (style.IsActive)
                    {
                        await DisableStyleAsync(style);
                        style.Dispose();
                        
                        SaveSettings();
                        SettingsSerializer.Current.Save(this);
                    }
                }
            }
            else
            {
                // Built without its own subscription; it serves for comparison and is subscribed
                // only if it becomes the stored style in the else branch.
                style = new BimStyle(dataObject, _repository, _dialogService, _browserCommandSource, this, false);

                if (_styles.TryGetValue(dataObject.Id, out BimStyle previousStyle))
                {
                    if (style.IsSetByDefault != previousStyle.IsSetByDefault)
                    {
                        previousStyle.IsSetByDefault = style.IsSetByDefault;
                    }

                    if (previousStyle.IsActive)
                    {
                        // Except compares whole key/value pairs, so a setting whose color or
                        // hidden flag changed shows up in both lists. Example: old {S1: red} and
                        // new {S1: blue, S2: hidden} give removed [S1 red] and added [S1 blue, S2
                        // hidden].
                        List<KeyValuePair<Guid, (ColorS, bool)>> addedSettings = style.StyleSettings.Except(previousStyle.StyleSettings).ToList();
                        List<KeyValuePair<Guid, (ColorS, bool)>> removedSettings = previousStyle.StyleSettings.Except(style.StyleSettings).ToList();

                        // Removals run before additions so undoing an old entry doesn't strip a
                        // color that an added entry sets on the same nodes.
                        foreach (KeyValuePair<Guid, (ColorS, bool)> removedSetting in removedSettings)
                        {
                            await ApplyStyleSettingAsync(removedSetting, false);
                        }
                        foreach (KeyValuePair<Guid, (ColorS, bool)> removedSetting in addedSettings)
                        {
                            await ApplyStyleSettingAsync(removedSetting, true);
                        }
                    }

                    // A style flagged as new is applied and activated on its first synchronized
                    // snapshot; the flag is cleared first, so later updates don't apply it again.
                    if (previousStyle.IsNew)
                    {
                        previousStyle.SetIsNew(false);
                        await ApplyStyleAsync(previousStyle);
                        previousStyle.IsActive = true;
                        SaveSettings();
                        SettingsSerializer.Current.Save(this);
                    }

                    // The existing instance is kept, so references in ApplyedStyles stay valid; it
                    // goes through Dispose, Update and Subscribe to take the new contents.
                    previousStyle.Dispose();
                    previousStyle.Update(dataObject);
                    previousStyle.Subscribe();
                }
                else
                {
                    // A style seen for the first time is applied only when it is flagged as set by
                    // default.
                    if (style.IsSetByDefault)
                    {
                        await ApplyStyleAsync(style);
                        style.IsActive = true;
                    }
                    _styles[dataObject.Id] = style;
                    style.Subscribe();
                }
            }
        }

        /// <summary>
        /// Folder updates. Removal only drops the folder's own subscription and snapshot. For a
        /// known folder, children that weren't in the stored snapshot are subscribed by type; a
        /// child whose count value changed also counts as added. A folder's first snapshot is only
        /// stored.
        /// </summary>
        private async void ProcessStyleFolder(IDataObject dataObject)
        {
            if (dataObject.ObjectStateInfo.State == ObjectState.DeletedPermanently || dataObject.ObjectStateInfo.State == ObjectState.InRecycleBin || dataObject.IsForbidden())
            {
                if (_stylesFoldersSubscriptions.TryGetValue(dataObject.Id, out var subscription))
                {
                    subscription.Dispose();
                    _stylesFoldersSubscriptions.Remove(dataObject.Id);
                    _styleFolders.TryRemove(dataObject.Id, out var oldFolder);
                }
            }
            else
            {
                if (_styleFolders.TryGetValue(dataObject.Id, out IDataObject oldFolder))
                {
                    var added = dataObject.TypesByChildren.Except(oldFolder.TypesByChildren);
                    foreach (KeyValuePair<Guid, int> key in added)
                    {
                        var object_ = await _repository.GetObjectAsync(key.Key, _dispatcher);
                        if (_typeProvider.IsStyleFolderType(object_.Type.Name))
                        {
                            SubscribeForUpdatesFolder(object_.Id, ProcessStyleFolder);
                        }
                        else if (_typeProvider.IsStyleType(object_.Type.Name))
                        {
                            SubscribeForUpdatesStyle(object_.Id, ProcessStyle);
                        }
                    }
                }
                // Stored after the diff, so the next snapshot is compared against this one.
                _styleFolders[dataObject.Id] = dataObject;
            }
        }

        /// <summary>
        /// Applies each style in list order, then persists once for the whole batch.
        /// </summary>
        public async Task ApplyStyleAsync(List<BimStyle> styles)
        {
            foreach (BimStyle style in styles)
            {
                await ApplyStyleAsync(style);
            }
            SaveSettings();
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Applies every setting, marks the style active and appends it at the end of the order
        /// unless it is already present.
        /// </summary>
        public async Task ApplyStyleAsync(BimStyle style)
        {
            foreach (KeyValuePair<Guid, (ColorS, bool)> search in style.StyleSettings.ToList())
            {
                await ApplyStyleSettingAsync(search, true);
            }
            
            style.IsActive = true;
            if (!ApplyedStyles.Contains(style))
                ApplyedStyles.Add(style);
        }

        /// <summary>
        /// After disabling, all remaining applied styles are re-applied in order, because undoing a
        /// setting uncolors and re-enables nodes that other styles may share.
        /// </summary>
        public async Task DisableStyleAsync(List<BimStyle> styles)
        {
            foreach (BimStyle style in styles)
            {
                await DisableStyleAsync(style);
            }
            foreach (BimStyle style in ApplyedStyles)
            {
                await ApplyStyleAsync(style);
            }

            SaveSettings();
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Removes the style from the order first, then undoes each of its settings.
        /// </summary>
        public async Task DisableStyleAsync(BimStyle style)
        {
            ApplyedStyles.Remove(style);

            foreach (KeyValuePair<Guid, (ColorS, bool)> search in style.StyleSettings.ToList())
            {
                await ApplyStyleSettingAsync(search, false);
            }
            style.IsActive = false;
        }

        /// <summary>
        /// Loads the search object, runs its request and either applies or reverts it. A visible
        /// setting colors the nodes and enables them; a hidden one only disables them in the tree.
        /// Reverting uncolors a visible setting, and any setting's nodes are re-enabled.
        /// </summary>
        public async Task ApplyStyleSettingAsync(KeyValuePair<Guid, (ColorS, bool)> search, bool apply)
        {
            var dataObject = await _repository.GetObjectAsync(search.Key, _dispatcher);
            string request = dataObject.Attributes[AttributeNames.SearchRequest].ToString();
            SearchSetState state = _searchSetSerializer.DeserializeFromJson(request);
            List<IfcNodeId> ids = _modelSearchService.Search(state, int.MaxValue).Select(x => new IfcNodeId(x.ElementId, x.ModelPartId)).ToList();
            ColorS color = search.Value.Item1;
            bool hidden = search.Value.Item2;

            if (apply)
            {
                if (!hidden)
                {
                    // ColorS channels are copied one to one into the SDK color.
                    _mainViewmodel.RenderViewerViewModel.SetStyleColor(ids, new Bim.SDK.Color(color.R, color.G, color.B, color.A));
                    _mainViewmodel.ObjectsTree.ChangeNodesEnabledState(ids, true);
                }
                else
                {
                    _mainViewmodel.ObjectsTree.ChangeNodesEnabledState(ids, false);
                }
            }
            else
            {
                if (!hidden)
                    _mainViewmodel.RenderViewerViewModel.UnColorStyleObjects(ids);
                _mainViewmodel.ObjectsTree.ChangeNodesEnabledState(ids, true);
            }
        }

        /// <summary>
        /// Reverts every setting of the applied styles without changing ApplyedStyles or IsActive,
        /// so ShowAllStylesAsync can restore the same state.
        /// </summary>
        public async Task HideAllStylesAsync()
        {
            foreach (BimStyle style in ApplyedStyles)
            {
                foreach (KeyValuePair<Guid, (ColorS, bool)> search in style.StyleSettings.ToList())
                {
                    await ApplyStyleSettingAsync(search, false);
                }
            }
        }
        
        public async Task ShowAllStylesAsync()
        {
            foreach (BimStyle style in ApplyedStyles)
            {
                foreach (KeyValuePair<Guid, (ColorS, bool)> search in style.StyleSettings.ToList())
                {
                    await ApplyStyleSettingAsync(search, true);
                }
            }
        }

        /// <summary>
        /// Command handler. Disables the selected style and re-applies the rest in order. Settings
        /// are saved and the provider notified even when nothing is selected.
        /// </summary>
        public async void DisableStylesFromOrder()
        {
            if (SelectedOrderStyle != null)
            {
                await DisableStyleAsync(SelectedOrderStyle);
                foreach (BimStyle style in ApplyedStyles)
                {
                    await ApplyStyleAsync(style);
                }
            }
            SaveSettings();
            SettingsSerializer.Current.Save(this);
            _typeProvider.NotifyStylesChanged();
        }

        /// <summary>
        /// Swaps the selection with the entry above it; the command allows this only when the index
        /// is above zero. The style moved down is re-applied so it wins on shared nodes: [A, B, C]
        /// with C selected becomes [A, C, B], and B is re-applied.
        /// </summary>
        public void OrderUp()
        {
            var selectedStyle = SelectedOrderStyle;
            var idx = ApplyedStyles.IndexOf(selectedStyle);
            var upperStyle = ApplyedStyles[idx - 1];
            ApplyedStyles[idx] = upperStyle;
            ApplyedStyles[idx - 1] = selectedStyle;
            ApplyStyleAsync(upperStyle);
            InvalidateCommands();
            SaveSettings();
            SettingsSerializer.Current.Save(this);
        }
               
        /// <summary>
        /// Mirror of OrderUp: [A, B, C] with A selected becomes [B, A, C], and A, now later in the
        /// order, is re-applied.
        /// </summary>
        public void OrderDown()
        {
            var selectedStyle = SelectedOrderStyle;
            var idx = ApplyedStyles.IndexOf(selectedStyle);
            var upperStyle = ApplyedStyles[idx + 1];
            ApplyedStyles[idx] = upperStyle;
            ApplyedStyles[idx + 1] = selectedStyle;
            ApplyStyleAsync(selectedStyle);
            InvalidateCommands();
            SaveSettings();
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Breadth-first walk from the model's children: folders are queued and recorded in
        /// _styleFolders, styles are collected, and objects of any other type are neither kept nor
        /// descended into.
        /// </summary>
        public async Task<IDataObject[]> GetCoordinationModelStylesAsync(IDataObject coordinationModelSource)
        {
            var result = new List<IDataObject>();
            var queue = new Queue<IDataObject>();
                        
            await ProcessChildrenAsync(queue, coordinationModelSource.TypesByChildren, result);
            
            while (queue.Any())
            {
                IDataObject cur = queue.Dequeue();
                await ProcessChildrenAsync(queue, cur.TypesByChildren, result);
            }
            
            return result.ToArray();
        }

        protected void InitCommands()
        {
            _disableStylesFromOrderCommand = new DelegateCommand(DisableStylesFromOrder, CanDisable) { Caption = Resources.DisableStyle, Icon = Icons.Instance.StyleBrushMinus };
            _orderUpCommand = new DelegateCommand(OrderUp, CanApplyOrderUp) { Caption = Resources.ChangeOrderUp, Icon = ThemeIcons.Instance.UpArrowIcon };
            _orderDownCommand = new DelegateCommand(OrderDown, CanApplyOrderDown) { Caption = Resources.ChangeOrderDowm, Icon = ThemeIcons.Instance.DownArrowIcon };
        }

        public bool CanDisable()
        {
            return SelectedOrderStyle != null;
        }

        /// <summary>
        /// IndexOf gives -1 when the selection isn't in the list, which fails the index &gt; 0
        /// test.
        /// </summary>
        public bool CanApplyOrderUp()
        {
            return CanDisable() && ApplyedStyles.IndexOf(SelectedOrderStyle) > 0;
        }
        
        public bool CanApplyOrderDown()
        {
            return CanDisable() && ApplyedStyles.IndexOf(SelectedOrderStyle) < ApplyedStyles.Count - 1;
        }

        /// <summary>
        /// Toolbar order: up, down, separator, disable; each button shows only its icon.
        /// </summary>
        protected void InitOderToolbar()
        {
            ToolbarOrderItems.Clear();
            var builder = new ToolbarBuilder(ToolbarOrderItems);
            builder.AddButtonItem("tbiOrderUpStyle").WithCommand(_orderUpCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiOrderDownStyle").WithCommand(_orderDownCommand).WithShowCaption(false);
            builder.AddSeparator();
            builder.AddButtonItem("tbiCancelStyle").WithCommand(_disableStylesFromOrderCommand).WithShowCaption(false);
        }

        /// <summary>
        /// Updates only the property; each caller follows it with SettingsSerializer.Current.Save
        /// to persist. Id is nullable, and Value is taken for each applied style.
        /// </summary>
        private void SaveSettings()
        {
            StylesSettings = ApplyedStyles.Select(x => x.Id.Value).ToList();
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Called after any change to the selection or order, because all three CanExecute checks
        /// read SelectedOrderStyle and its index.
        /// </summary>
        public void InvalidateCommands()
        {
            _orderDownCommand.RaiseCanExecuteChanged();
            _orderUpCommand.RaiseCanExecuteChanged();
            _disableStylesFromOrderCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disposes every style, then the folder subscriptions, then the style subscriptions;
        /// ApplyedStyles itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (var style in _styles)
            {
                style.Value.Dispose();
            }
            _styles.Clear();

            _styleFolders.Clear();
            foreach (var sub in _stylesFoldersSubscriptions)
                sub.Value.Dispose();
            _stylesFoldersSubscriptions.Clear();

            foreach (var sub in _stylesSubscriptions)
                sub.Value.Dispose();
            _stylesSubscriptions.Clear();
        }

        /// <summary>
        /// Fetches each child by id. A folder is queued for the caller's walk and recorded for
        /// later diffs, and a style is added to the result.
        /// </summary>
        private async Task ProcessChildrenAsync(Queue<IDataObject> inQueue, IDictionary<Guid, int> typesByChildren, List<IDataObject> outResult)
        {
            foreach (var child in typesByChildren.Keys)
            {
                var object_ = await _repository.GetObjectAsync(child, _dispatcher);
                if (_typeProvider.IsStyleFolderType(object_.Type.Name))
                {
                    inQueue.Enqueue(object_);
                    _styleFolders[object_.Id] = object_;
                }
                else if (_typeProvider.IsStyleType(object_.Type.Name))
                {
                    outResult.Add(object_);
                }
            }
        }
    }
}
