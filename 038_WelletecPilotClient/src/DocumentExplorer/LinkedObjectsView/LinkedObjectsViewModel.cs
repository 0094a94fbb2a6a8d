/*
 * Shows and edits the objects linked to a document, where each link is an AttachedFile relation
 * from the document to its target. The constructor subscribes to repository notifications and
 * loads the current links. Notify reruns ReloadAttachments, which compares the relations with the
 * attachment list and loads new targets asynchronously. Adding, pasting and removing write
 * relations through one repository modifier per batch, and the local list changes only when Apply
 * returns a non-empty id. Counter tracks the live attachments, and the toolbar, including plugin
 * toolbars, is rebuilt from the current selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Reports;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView
{
    public class LinkedObjectsViewModel : AttachmentsManager, IObjectsListener, IDispatchingListener, ILinkedObjectsManager, ITitleProvider, ILinkedTab
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IObjectNodeViewModel _objectNodeViewModel;
        private readonly DelegateCommand _pasteAttachmentsCommand;
        /// <summary>
        /// Set while LoadAttachments runs; ReloadAttachments returns early while it is true.
        /// </summary>
        private bool _isLoading;
        private int _counter;
        /// <summary>
        /// Holds the current selection and is kept non-null, because OnSelectionChanged swaps null
        /// for an empty array. The toolbar passes it to the remove command and uses it to build the
        /// plugin context.
        /// </summary>
        private IList _selectedAttachments = new IAttachment[] { };
        private Guid _tabId = Guid.Parse("cc7e1fdb-c7bb-47cb-8924-4e256f4bc013");

        public LinkedObjectsViewModel(IViewModelContext viewModelContext, IObjectNodeViewModel objectNodeViewModel)
            : base(viewModelContext, objectNodeViewModel.StorageItem.Id)
        {
            if (viewModelContext == null)
                throw new ArgumentNullException("viewModelContext");
            if (objectNodeViewModel == null)
                throw new ArgumentNullException("objectNodeViewModel");

            _viewModelContext = viewModelContext;
            _objectNodeViewModel = objectNodeViewModel;
            // Subscribing before the first reload lets later changes to the object reach Notify.
            _repository.Subscribe(new[] { objectNodeViewModel.RealId }, this);

            // CanPaste can start an async load and return false; the load callback raises
            // CanExecuteChanged so that the command is asked again.
            _pasteAttachmentsCommand = new DelegateCommand(Paste, CanPaste)
            {
                Caption = Resources.PasteCommandCaption,
                Icon = Icons.Instance.PasteIcon
            };
            
            ReloadAttachments();
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public ObservableCollection<object> ToolbarItems
        {
            // A new collection is built on every read, so raising a change for ToolbarItems is
            // enough to rebuild the toolbar for a new selection.
            get
            {
                var collection = new ObservableCollection<object>();
                var builder = new ToolbarBuilder(collection);

                var addMenuItem = builder.AddMenuItem("tbiAdd");
                addMenuItem.WithHeader(Welletec.Pilot.VisualElements.Properties.Resources.AddString)
                    .WithIcon(Icons.Instance.AddIcon);
                // The add submenu items are only built when the menu asks for its submenu.
                addMenuItem.SubmenuRequested += (o, e) =>
                    {
                        e.Builder.AddButtonItem("tbiAddObject")
                            .WithCommand(AddObjectAttachmentsCommand);

                        e.Builder.AddButtonItem("tbiAddFile")
                            .WithCommand(AddFileAttachmentsCommand);

                        e.Builder.AddButtonItem("tbiAddFolder")
                            .WithCommand(AddFolderAttachmentsCommand);
                    };
                builder.AddButtonItem("tbiRemoveAttachments")
                    .WithCommand(RemoveAttachmentsCommand)
                    .WithCommandParameter(_selectedAttachments);

                var extensions = _viewModelContext.ExtensionsObserver.GetService<IToolbar<LinkedObjectsContext>>().ToList();
                foreach (IToolbar<LinkedObjectsContext> toolbar in extensions)
                {
                    // Only AttachmentBase items reach plugins; any other selected entries are left
                    // out of the context.
                    var attachments = _selectedAttachments?.OfType<AttachmentBase>().ToArray() ?? new AttachmentBase[] { };

                    var context = new LinkedObjectsContext(attachments
                        .Select(x => DataObjects.Create(x.StorageItem)).ToList(), attachments.Any());
                    // Each plugin builds inside its own wrapper, which is disposed when Build
                    // returns.
                    using (var pluginToolbarBuilder = new PluginToolbarBuilder<LinkedObjectsContext>(builder, toolbar, context))
                    {
                        toolbar.Build(pluginToolbarBuilder, context);
                    }
                }

                return collection;
            }
        }

        public int Counter
        {
            get => _counter;
            set
            {
                _counter = value;
                NotifyOfPropertyChange(nameof(Counter));
            }
        }

        public void OnSelectionChanged(IList selection)
        {
            _selectedAttachments = selection ?? new IAttachment[] { };
            // Rebuilds the toolbar so that the remove button and the plugin contexts see the new
            // selection.
            NotifyOfPropertyChange("ToolbarItems");
        }

        public override void OnAttachmentsVisibilityChanged()
        {
            base.OnAttachmentsVisibilityChanged();
            // Refreshes Counter after the base class has handled the visibility change.
            RecalculateCounter();
        }

        protected override string PreviewDropString => Resources.AddLinkedObjectAttachmentDropHint;

        private bool CanPaste()
        {
            // Pasting into a node that is still downloading is refused.
            if (_objectNodeViewModel.GetRealNode().SynchronizationState == SynchronizationState.Download)
                return false;

            if (!ClipboardHandler.ContainsData(ObjectsViewModel.CopiedNodesDataTypeName))
                return false;

            // The clipboard must hold an ArrayList of object ids; any other payload disables
            // paste.
            var copiedItems = ClipboardHandler.GetData(ObjectsViewModel.CopiedNodesDataTypeName) as ArrayList;
            if (copiedItems == null)
                return false;

            var objectsToPaste = copiedItems.ToArray()
                .Select(x => (Guid) x)
                .Select(x => _repository.GetObject(x))
                .ToList();

            // Shortcuts, matched by type name, are replaced by their targets so that the link
            // points at the real object.
            var shortcuts = objectsToPaste
                .Where(x => x.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                .ToList();
            objectsToPaste = objectsToPaste.Except(shortcuts).ToList();

            if (shortcuts.Any())
            {
                var shortcutTarget = shortcuts
                    .Select(x => ShortcutNodeViewModel.GetTargetId(x))
                    .ToList();

                var targets = _repository.GetCachedObjects(shortcutTarget);

                // If a target is not cached as loaded, paste stays disabled until the loader
                // finishes. The loader's callback re-queries CanPaste, which then finds the
                // targets. For example, one shortcut with a missing target starts a load and
                // returns false, and the next call adds the target and returns true.
                var notLoaded = targets.Any(x => x.DataState != DataState.Loaded);
                if (notLoaded)
                {
                    var loader = new ObjectsLoader(_repository, _viewModelContext.ConnectionListener, _dialogService.UiThreadDispatcher);
                    loader.Load(shortcutTarget, _ => _pasteAttachmentsCommand.RaiseCanExecuteChanged());
                    return false;
                }
                else
                {
                    objectsToPaste.AddRange(targets);
                }
            }

            // For example, a clipboard with two plain objects gives true, and so does one shortcut
            // whose target is loaded.
            return objectsToPaste.Any();
        }

        private void Paste()
        {
            var destination = _objectNodeViewModel.GetRealNode();
            var destinationObj = _repository.GetObject(destination.Id);

            var copiedItems = ClipboardHandler.GetData(ObjectsViewModel.CopiedNodesDataTypeName) as ArrayList;
            if (copiedItems == null)
                return;

            var copiedIds = copiedItems.ToArray().Select(x => (Guid)x);
            // The clipboard is cleared before the relations are written, so a copied set is pasted
            // only once.
            ClipboardHandler.Clear();

            // Skips objects already stored under this document and objects already linked, so no
            // duplicate relation is created. Shortcuts are replaced by their targets, as in CanPaste.
            var objectsToPaste = copiedIds.Select(x => _repository.GetObject(x))
                .Select(x => x.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8"
                    ? _repository.GetObject(ShortcutNodeViewModel.GetTargetId(x))
                    : x)
                .Where(x => x.Source.ParentId != destinationObj.Id && _attachments.All(a => a.StorageItem.Id != x.Id))
                .ToList();
            CreateRelations(objectsToPaste);
        }

        protected override List<IObject> AddAttachmentsCore(List<IObject> objectsToAdd)
        {
            // Relations are written first. If there is nothing to add, or Apply returns an empty
            // id, the base list is not touched and no object is reported as added.
            if (CreateRelations(objectsToAdd) == Guid.Empty)
                return new List<IObject>();

            objectsToAdd = base.AddAttachmentsCore(objectsToAdd);
            RecalculateCounter();
            return objectsToAdd;
        }

        protected override void RemoveAttachmentsCore(List<IAttachment> attachmentList)
        {
            // An empty list returns before any modifier is created.
            if (!attachmentList.Any())
                return;

            var modifier = _repository.NewModifier();

            // Every removal goes into one modifier, so they are all applied as one change.
            foreach (var attachment in attachmentList)
            {
                var relation = _objectNodeViewModel.StorageItem.GetRelation(attachment.StorageItem, RelationType.AttachedFile);
                modifier.EditObject(_objectNodeViewModel.StorageItem.Id).RemoveRelationById(relation.Id);
            }

            // An empty id from Apply leaves the local list and the counter as they were.
            if (modifier.Apply() == Guid.Empty) 
                return;

            base.RemoveAttachmentsCore(attachmentList);
            RecalculateCounter();
        }

        public virtual bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public ICommand PasteAttachmentsCommand => _pasteAttachmentsCommand;

        private void ReloadAttachments()
        {
            // A reload is skipped while a load runs; AttachmentsLoaded clears the flag afterwards.
            if (IsLoading)
                return;

            var newAttachments = _objectNodeViewModel.StorageItem.Relations
                .Where(x => x.Type == RelationType.AttachedFile).Select(x => x.TargetId).ToList();

            // Example: if the relations point to A, B and C while the list holds A and D, then D
            // is removed, B and C are loaded, and A stays.
            var oldAttachments = _attachments.Where(x => !newAttachments.Contains(x.StorageItem.Id)).ToList();
            var newItems = newAttachments.Where(x => _attachments.FirstOrDefault(a => a.StorageItem.Id == x) == null).ToList();

            foreach (var oldAtt in oldAttachments)
            {
                _attachments.Remove(oldAtt);
            }

            if (newItems.Any())
            {
                // IsLoading stays set until the AttachmentsLoaded callback, so the counter below
                // covers only the items already in the list.
                IsLoading = true;
                LoadAttachments(newItems, AttachmentsLoaded);
            }

            RecalculateCounter();
        }

        private void AttachmentsLoaded()
        {
            IsLoading = false;
            RecalculateCounter();
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Reacts only when the notification includes this document's id.
            if (ids.All(x => x != _objectNodeViewModel.StorageItem.Id))
                return;

            ReloadAttachments();
        }

        /// <summary>
        /// Objects picked in the explorer dialog become new links through AddAttachmentsCore.
        /// </summary>
        protected override IEnumerable<INodeViewModel> GetSelectedObjects() =>
            _dialogService.ShowObjectsExplorerDialog(Resources.ChooseLinkedElementsCaption, Resources.LinkOkButtonCaption);

        protected override List<string> GetSelectedFiles() => _dialogService.ShowSelectSourceFileDialog(
            _pilotStorage, Resources.ChooseLinkedElementsCaption, true, "LinkedObjectsAttachmentsDialogPath", null,
            GetFileAttachmentsFilter(), true);

        protected override List<string> GetSelectedFolders()
        {
            var path = _dialogService.ShowSelectSourceFolderDialog(_pilotStorage, Resources.ChooseLinkedElementsCaption, null);
            // A cancelled or empty choice gives null rather than an empty list.
            if (string.IsNullOrEmpty(path))
                return null;

            return new List<string> { path };
        }

        /// <summary>
        /// Builds one AttachedFile relation from this document to each object and applies them
        /// together. It returns Guid.Empty for an empty list and otherwise Apply's result.
        /// </summary>
        private Guid CreateRelations(List<IObject> objectsToPaste)
        {
            if (!objectsToPaste.Any())
                return Guid.Empty;

            var modifier = _repository.NewModifier();
            foreach (var objToPaste in objectsToPaste)
            {
                modifier.AddRelation(_objectNodeViewModel.StorageItem.Id, objToPaste.Id, RelationType.AttachedFile, null);
            }

            return modifier.Apply();
        }

        public string Title => Resources.LinkedObjects;

        public Guid TabId => _tabId;

        private void RecalculateCounter()
        {
            // Counts the attachments that are neither deleted nor in the recycle bin; for example,
            // five attachments with one deleted and one in the bin give 3.
            Counter = _attachments.Count(x => !x.IsDeleted && !x.IsInRecycleBin);
        }
    }
}
