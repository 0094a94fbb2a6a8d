/*
 * Connects the annotation layer to the client's object repository, dialog service, navigation,
 * plugin add-ins and access checks by overriding the base proxy for one document object. The
 * constructor reads the database id and the current person once, and the user mark, user name and
 * position-based user id all come from that snapshot. Card, state and list-extension methods
 * return empty results until SetBuilder has supplied a builder. Every object lookup goes through
 * GetObject, so an object that is not yet loaded is treated the same as a missing one. State
 * changes are written through a repository modifier, and correspondence-history calls are queued
 * on the context dispatcher instead of running inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.TasksNext.TaskFilters;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.VisualElements.Dialogs;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.Client.Annotations.Filters;
using Welletec.Pilot.Client.Controls.Tools;
using static Welletec.Pilot.Core.ImmutableExtensions;
using static Welletec.Pilot.Core.AttributePermissionExtensions;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;
using RemarkKind = Welletec.Pilot.DataClasses.Configuration.RemarkKind;

namespace Welletec.Pilot.Client.Annotations
{
    public class AnnotationProxy : BaseAnnotationProxy, IAnnotationBuilderBasedProxy
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly Guid _objectId;
        private readonly IViewModelContext _context;
        private readonly IAccessChecker _accessChecker;
        /// <summary>
        /// Remains Guid.Empty when the person has no main position (MainPosition() returns 0);
        /// otherwise the constructor derives it from the database id and that position.
        /// </summary>
        private readonly Guid _userGuid = Guid.Empty;
        private readonly INPerson _person;
        private readonly string _mark;
        private readonly Guid _databaseId;
        /// <summary>
        /// Stays null until SetBuilder is called, and GetObjectCard, GetStatesInfo and the two
        /// list-extension methods return early while it is null.
        /// </summary>
        private IAnnotationBuilder _builder;
        /// <summary>
        /// Together with the list below, this caches the search states. The list is rebuilt only
        /// when the repository's metadata version differs from this stored value.
        /// </summary>
        private long _metadataVersion;
        private List<INUserState> _annotationSearchUserStates;


        /// <summary>
        /// The person, database id and user mark are read here only once, so a later change of the
        /// current person is not reflected by this instance.
        /// </summary>
        public AnnotationProxy(
            IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            Guid objectId,
            IViewModelContext context,
            IAccessChecker accessChecker)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _objectId = objectId;
            _context = context;
            _accessChecker = accessChecker;
            _databaseId = repository.GetDatabaseId();
            _person = repository.CurrentPerson();
            _mark = CalcUserMark(_person.DisplayName);
            // A position id of 0 means no main position, so no position-based user id is produced.
            if (_person.MainPosition() != 0)
            {
                _userGuid = SignatureUtils.Id2Guid(_databaseId, _person.MainPosition());
            }
        }

        public override string GetUserMark()
        {
            return _mark;
        }

        public void SetBuilder(IAnnotationBuilder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Returns null when the context or builder is missing. Otherwise it returns a new card
        /// view model, filled either from an existing loaded annotation or as an empty card of the
        /// requested remark type.
        /// </summary>
        public override object GetObjectCard(Guid annotationId, int remarkTypeId, bool isInEditMode, bool showCreatedModifiedBy)
        {
            if (_context == null || _builder == null)
            {
                return null;
            }

            var annotationIObject = GetObject(annotationId);
            var objectCard = new ObjectCardViewModel(_context.ObjectCardContext);
            // No loaded annotation exists under this id, so a blank card of remarkTypeId is
            // created under the document object, and the current person is shown as its author.
            if (annotationIObject == null)
            {
                var type = _repository.GetType(remarkTypeId);
                objectCard.CreateCard(type, annotationId, null, GetObject(_objectId), null, !isInEditMode);
                objectCard.CreatedAuthor = _repository.CurrentPerson().DisplayName;
                objectCard.ShowCreatedModifiedBy = showCreatedModifiedBy;

                // Falls back to the login when the display name is empty, so the author field is
                // not left blank.
                if (String.IsNullOrEmpty(objectCard.CreatedAuthor))
                {
                    objectCard.CreatedAuthor = _repository.CurrentPerson().Login;
                }
            }
            else
            {
                // Looks the object up again by the id just found and takes its type from the
                // repository, so the card is built from the repository's current type definition.
                annotationIObject = GetObject(annotationIObject.Id);
                var type = _repository.GetType(annotationIObject.Type.Id);
                objectCard.CreateCard(type, annotationIObject.Id, annotationIObject, annotationIObject.Parent,
                                      null, !isInEditMode);
                objectCard.ShowCreatedModifiedBy = showCreatedModifiedBy;
                // Fills the author from the object's creator only if CreateCard did not already
                // set it. The null-conditional covers the case where the object is no longer
                // loaded.
                if (String.IsNullOrEmpty(objectCard.CreatedAuthor))
                {
                    objectCard.CreatedAuthor = GetObject(annotationId)?.Creator.DisplayName;
                }
            }
            return objectCard;
        }

        /// <summary>
        /// Returns true without any dialog when the card says no pre-submit validation is needed.
        /// Otherwise it runs validation inside a blocking long-process dialog.
        /// </summary>
        public override bool ValidateAttributesBeforeSubmit(object iObjectCard)
        {
            ObjectCardViewModelBase objectCard = (ObjectCardViewModelBase)iObjectCard;

            if (!objectCard.IsValidationBeforeSubmitRequired)
            {
                return true;
            }

            // Stays false if the user cancels. The resulting OperationCanceledException is
            // swallowed, and the caller sees a failed validation instead of an exception.
            bool validationResult = false;

            _context.DialogService.ShowLongProcessDialogSync(Resources.ObjectDialogViewTitleCreate, Resources.ObjectDialogViewTitleCreate, String.Empty,
                                                             token =>
                                                             {
                                                                 try
                                                                 {
                                                                     validationResult = ObjectDialogViewModel.ValidateAttributesBeforeSubmit(_context.DialogService, objectCard, token);
                                                                 }
                                                                 catch (OperationCanceledException) { }
                                                             });

            return validationResult;
        }

        public override object GetElementBookUtils()
        {
            return new ElementBookUtils(_repository, _context.ConnectionListener, _context.DialogService.UiThreadDispatcher);
        }

        public override object GetNavigationProvider()
        {
            return _context.Context.GetNavigationProvider();
        }

        public override long GetMetadataVersion()
        {
            return _context.Context.GetRepository().GetMetadataVersion();
        }

        /// <summary>
        /// Returns an empty info object when the builder is missing or the repository is not
        /// initialized. Otherwise it collects the current state per user-state attribute, plus the
        /// transitions the current person may take.
        /// </summary>
        public override object GetStatesInfo(Guid annotationId)
        {
            if (_context == null || _builder == null)
            {
                return new AnnotationStatesInfo();
            }
            var repository = _context.Context.GetRepository();
            if (!repository.IsInitialized)
            {
                return new AnnotationStatesInfo();
            }
            var obj = GetObject(annotationId);
            // When the object is missing or not loaded, the list is empty, so the loop below never
            // touches the null object.
            var stateAttributes = obj == null
                                      ? new List<INAttribute>()
                                      : obj.Type.Attributes.Where(x => x.Type == MAttrType.UserState).OrderBy(x => x.DisplaySortOrder).ToList();
            var states = new Dictionary<string, INUserState>();
            var transitionCommands = new List<StateTransitionCommandArg>();
            foreach (var attr in stateAttributes)
            {
                DValue value;
                if (obj.Attributes.TryGetValue(attr.Name, out value) && value != null)
                {
                    if (value.GuidValue != null)
                    {
                        var state = repository.GetUserState(value.GuidValue.Value);
                        // The system "none" state is left out, so an attribute in that state has
                        // no entry in the dictionary.
                        if (state != null && state.Id != SystemStates.NONE_STATE_ID)
                        {
                            states[attr.Name] = state;
                        }
                    }
                }
                // Transitions are asked for on every attribute, whether or not that attribute
                // currently has a state value.
                var transitionManager = new TransitionManager(repository);
                foreach (var transition in transitionManager.GetAvailableTransitions(attr, obj.Source.Attributes, repository.CurrentPerson()))
                {
                    // Transitions with an empty display name are skipped, so they get no command
                    // in the annotation UI.
                    if (!String.IsNullOrEmpty(transition.DisplayName))
                    {
                        var stateTo = repository.GetUserState(transition.StateTo);
                        transitionCommands.Add(new StateTransitionCommandArg
                            {
                                TransitionTitle = transition.DisplayName,
                                StateTo = stateTo,
                                AttrName = attr.Name
                            });
                    }
                }
            }
            return new AnnotationStatesInfo(states, transitionCommands, repository.GetMetadataVersion());
        }

        /// <summary>
        /// Returns the distinct user states that can occur on any non-deleted child type of the
        /// doc_remarksFolder type, for use as search filter values.
        /// </summary>
        public override object GetAnnotationSearchStates()
        {
            if (_context == null)
            {
                return new List<INUserState>();
            }

            Dictionary<Guid, INUserState> userStates = new Dictionary<Guid, INUserState>();
            var repository = _context.Context.GetRepository();
            var metadataVersion = repository.GetMetadataVersion();
            // On the first call _metadataVersion is 0 and the list is null, so the list is always
            // built. Example: a call at version 5 fills the cache, a later call at version 5
            // returns the same list instance, and a call at version 6 rebuilds it.
            if (metadataVersion == _metadataVersion && _annotationSearchUserStates != null)
            {
                return _annotationSearchUserStates;
            }

            _metadataVersion = metadataVersion;
            var remarkFolderType = repository.GetType("doc_remarksFolder");
            var allUserStates = repository.GetUserStates().ToList();
            // Walks every child type of the remarks folder type and looks at each user-state
            // attribute. Each such attribute points through its configuration to one state
            // machine.
            foreach (var childTypeId in remarkFolderType.Children)
            {
                INType childType = repository.GetType(childTypeId);
                if (!childType.IsDeleted)
                {
                    foreach (INAttribute attribute in childType.Attributes)
                    {
                        if (attribute.Type == MAttrType.UserState)
                        {
                            Guid stateMachineId = attribute.ParsedConfiguration().UserStateConfiguration.StateMachineId;
                            var stateMachine = repository.GetStateMachine(stateMachineId);
                            // A state is included if it is a key of the machine's transition map.
                            // The dictionary keeps the first instance, so a state shared by
                            // several machines or types appears only once.
                            foreach (var s in allUserStates.Where(x => stateMachine.StateTransitions.Keys.Contains(x.Id)))
                            {
                                if (!userStates.ContainsKey(s.Id))
                                {
                                    userStates.Add(s.Id, s);
                                }
                            }
                        }
                    }
                }
            }
            _annotationSearchUserStates = userStates.Values.ToList();
            return _annotationSearchUserStates;
        }

        /// <summary>
        /// Offers the list context menu to every registered add-in. Each add-in gets its own
        /// context built from the selected annotation ids.
        /// </summary>
        public override void ExtendAnnotationsListContextMenu(object iContextMenuBuilder, IEnumerable<Guid> selectedAnnotationsIds)
        {
            if (_context == null || _builder == null)
            {
                return;
            }

            var builder = (IContextMenuBuilder)iContextMenuBuilder;
            var addins = _context.ExtensionsObserver.GetService<IMenu<DocumentAnnotationsListContext>>().ToList();
            foreach (var addin in addins)
            {
                // The selected ids are turned into data objects separately for each add-in, so no
                // add-in shares a context list with another.
                var objs = selectedAnnotationsIds.Select(x => DataObjects.Create(GetObject(x))).ToList();
                var ctx = new DocumentAnnotationsListContext(objs);
                // The plugin menu builder is disposed right after Build, which limits the add-in's
                // access to this single build pass.
                using (var obj = new PluginMenuBuilder<DocumentAnnotationsListContext>(builder, addin, ctx))
                    addin.Build(obj, ctx);
            }
        }

        public override void ExtendAnnotationsListToolbar(object iToolbarBuilder, IEnumerable<Guid> selectedAnnotationsIds)
        {
            if (_context == null || _builder == null)
            {
                return;
            }

            var builder = (IToolbarBuilder)iToolbarBuilder;
            var addins = _context.ExtensionsObserver.GetService<IToolbar<DocumentAnnotationsListContext>>().ToList();
            foreach (var addin in addins)
            {
                var objs = selectedAnnotationsIds.Select(x => DataObjects.Create(GetObject(x))).ToList();
                var ctx = new DocumentAnnotationsListContext(objs);
                using (var obj = new PluginToolbarBuilder<DocumentAnnotationsListContext>(builder, addin, ctx))
                    addin.Build(obj, ctx);
            }
        }

        /// <summary>
        /// Reads _builder without a null check, so SetBuilder must already have been called.
        /// </summary>
        public override DateTime? CurrentBuilderVersion()
        {
            return _builder.CurrentVersion;
        }

        public override IEnumerable<Tuple<Guid, Guid>> GetActualAnnotationsCopiedIdActualIdPairs()
        {
            // The copied-id/actual-id pairs are worked out from the repository and the current
            // document object, not from the builder.
            return XpsRenderAnnotationsModifier.GetActualAnnotationsCopiedIdActualIdPairs(_repository, GetObject(_objectId));
        }

        public override string GetUserName()
        {
            return _person.DisplayName;
        }

        public override int GetCurrentUserId()
        {
            return _person.Id;
        }

        public override bool CanCopyAnnotationToClipboard
        {
            get
            {
                return true;
            }
        }

        public override void CopyAnnotationToClipboard(Guid annotationId)
        {
            var annotation = GetObject(annotationId);
            ClipboardHandler.SetDataObject(ClipboardCopyObjectLink.CopyObjectsToClipboard(new[] { annotation },
                annotation.Type.Name + "_Copy", _context.Context));
        }

        public override bool CanShowSharingSettings
        {
            get
            {
                return true;
            }
        }

        public override void ShowSharingSettings(IEnumerable<Guid> annotationsIds)
        {
            var annotations = annotationsIds.Select(x => GetObject(x)).ToList();
            SharingSettingsViewModel.ShowSharingSettingsDialog(_context, annotations, false, DialogOptions.DefaultDialogOptions);
        }

        public override bool ShowSaveConfirmationDialog()
        {
            // A dismissed dialog yields null, which GetValueOrDefault turns into false, the same
            // result as declining.
            return _context.DialogService.ShowActionConfirmationDialog(
                Resources.SavingChangesDialogCaption,
                Resources.SavingAnnotationChangesMessage)
                   .GetValueOrDefault();
        }

        public override void NavigateTo(Guid targetId)
        {
            _context.Context.GetNavigationProvider().ShowObject(targetId);
        }

        /// <summary>
        /// Returns Guid.Empty for a person without a main position.
        /// </summary>
        public override Guid GetUserId()
        {
            return _userGuid;
        }

        public override INPerson GetCurrentPerson()
        {
            return _person;
        }

        public override Guid GetObjectId()
        {
            return _objectId;
        }

        /// <summary>
        /// An unloaded or missing annotation counts as not editable, and otherwise the access
        /// checker decides.
        /// </summary>
        public override bool CanUserEdit(Guid id)
        {
            var annotation = GetObject(id);
            if (annotation == null)
            {
                return false;
            }
            return _accessChecker.CanEdit(annotation);
        }

        /// <summary>
        /// Any exception from the position check is mapped to false, so an unknown or invalid
        /// position id simply denies editing.
        /// </summary>
        public override bool CanUserEdit(int posId)
        {
            try
            {
                return _person.IsPersonOnRequiredPosition(_databaseId, posId);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks in order: the annotation is loaded, the object is editable, the attribute exists
        /// on its type, and the attribute's own permission allows the current person. The first
        /// failing check returns false.
        /// </summary>
        public override bool CanUserEdit(string attributeName, Guid annotationObjId)
        {
            var annotation = GetObject(annotationObjId);
            if (annotation == null)
            {
                return false;
            }
            if (!_accessChecker.CanEdit(annotation))
            {
                return false;
            }
            var type = _repository.GetType(annotation.Type.Id);
            var attribute = type.Attributes.FirstOrDefault(x => x.Name == attributeName);
            if (attribute == null)
            {
                return false;
            }
            return attribute.CanEdit(_person, annotation.Source);
        }

        /// <summary>
        /// Lists the remark types that may be created on the document object, including each type's
        /// configured kinds with their colors.
        /// </summary>
        public override IEnumerable<RemarkTypeProxy> GetAvailableAnnotationTypes()
        {
            // Only the first child type of the document's type named doc_remarksFolder is used. If
            // the document is not loaded or has no such child, the result is an empty list.
            var remarkRootFolderType = GetObject(_objectId)?.Type.Children.Select(child => _repository.GetType(child))
                .FirstOrDefault(t => t.Name == "doc_remarksFolder");
            var result = new List<RemarkTypeProxy>();
            if (remarkRootFolderType != null)
            {
                // Keeps only types accepted by IsValidAnnotationType, that is, types with a
                // non-service string attribute.
                var remarkTypes = remarkRootFolderType.Children.Select(id => _repository.GetType(id)).Where(IsValidAnnotationType);
                foreach (var type in remarkTypes.ToArray())
                {
                    var remarkTypeProxy = new RemarkTypeProxy
                    {
                        TypeName = type.Name,
                        TypeTitle = type.Title,
                        TypeId = type.Id,
                        Icon = type.Icon
                    };
                    // Types without a remarks configuration are still listed, just with an empty
                    // kinds collection.
                    RemarksConfiguration remarksConfigurations = type.GetRemarksConfigurations();
                    if (remarksConfigurations != null)
                    {
                        foreach (RemarkKind remarkKind in remarksConfigurations.Kinds)
                        {
                            var remarkKindProxy = new RemarkKindProxy
                            {
                                Kind = remarkKind.Kind,
                                Color = remarkKind.Color,
                                Fill = remarkKind.Fill,
                                Stroke = remarkKind.Stroke
                            };
                            remarkTypeProxy.Kinds.Add(remarkKindProxy);
                        }
                    }

                    result.Add(remarkTypeProxy);
                }
            }
            return result;
        }

        /// <summary>
        /// The listener must implement IListener&lt;Guid&gt;; any other object makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void Subscribe(Guid annotationId, object listener)
        {
            _repository.Subscribe(annotationId, (IListener<Guid>)listener);
        }

        public override void Unsubscribe(Guid annotationId, object listener)
        {
            _repository.Unsubscribe(annotationId, (IListener<Guid>)listener);
        }

        /// <summary>
        /// The request is queued on the dispatcher, so this method returns before the repository
        /// has been called.
        /// </summary>
        public override void GetCorrespondenceAnnotationHistoryIds(Guid annotationId)
        {
            ExecuteInUiThread(() =>
            {
                _repository.GetAnnotationCorrespondenceHistory(annotationId);
            });
        }

        public override void SetReadCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds)
        {
            ExecuteInUiThread(() =>
            {
                _repository.SetAnnotationCorrespondenceHistory(annotationId, messageIds);
            });
        }

        public override void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId)
        {
            ExecuteInUiThread(() =>
            {
                _repository.DeleteAnnotationCorrespondenceHistory(annotationId);
            });
        }

        public override IAnnotationFilters GetAnnotationFilters(IAnnotationHandlerBase annotationHandler)
        {
            return new AnnotationFiltersViewModel(annotationHandler, _context.DialogService, _context.Context, new FilterSettings(_context.DialogService, _context.Context), new FilterEditorFactory());
        }

        public override bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// BeginInvoke only posts the action and does not wait for it, so exceptions inside it do
        /// not reach the caller of the public method.
        /// </summary>
        private void ExecuteInUiThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Annotations that are not loaded or not editable are dropped silently. The remaining ones
        /// are set to stateTo through one shared modifier.
        /// </summary>
        public override void SetState(Guid[] annotationIds, string attribute, Guid stateTo)
        {
            var annotations = annotationIds.Select(x => GetObject(x))
                                .Where(x => x != null && _accessChecker.CanEdit(x)).ToArray();
            var modifier = _repository.NewModifier();
            foreach (var annotation in annotations)
            {
                modifier.EditObject(annotation.Id).SetAttribute(attribute, stateTo);
            }
            // A single Apply sends every edit together. With no editable annotations, Apply still
            // runs on an empty modifier.
            modifier.Apply();
        }

        /// <summary>
        /// Returns null unless the repository reports the object as fully loaded, so a partially
        /// loaded object is treated like a missing one.
        /// </summary>
        private IObject GetObject(Guid id)
        {
            var obj = _repository?.GetObject(id);
            if (obj.DataState != DataState.Loaded)
            {
                return null;
            }
            return obj;
        }

        /// <summary>
        /// A type qualifies only if it has at least one string attribute that is not a service
        /// attribute.
        /// </summary>
        private bool IsValidAnnotationType(INType type)
        {
            return type.Attributes.Any(x => x.Type == MAttrType.String && !x.IsService);
        }
    }
}
