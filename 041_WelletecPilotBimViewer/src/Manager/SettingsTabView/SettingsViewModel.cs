/*
 * Builds the whole settings panel for one target object as a list of section view models shown as
 * tabs. The global settings object gets a common settings section first; any other object instead
 * loads its header asynchronously. A mesh processor section always follows. Converter sections are
 * added later, after async loading finds the model's source file extension or, failing that, for
 * every converter config on the global settings object. The loaded target and shortcut also drive
 * three commands that open a model, a part or a folder's parts in the viewer, and async failures
 * go to OnError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.SettingsSerialization;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Manager.SettingsTabView.DetailsSettingsView;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using log4net;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    public class SettingsViewModel : PropertyChangedBase, IRequestExceptionListener, ITitleProvider, IDisposable
    {
        private readonly IObjectsRepository _objectsRepository;
        private readonly IDialogService _dialogService;
        private readonly IRequestExceptionListener _requestExceptionListener;
        private bool _isTabSelected;
        private object _selectedItem;
        private int _selectedIndex;
        private string _title;
        private bool _showHeader;
        private IDataObject _targetObject;
        private DateTime _objectDate;
        private string _errorText;
        private ISecurityService _securityService;
        private IObjectModifier _modifier;
        private ParsingSettingsSerializer _settingsSerializer;
        private IDataObject _shortcut;
        private IBimCoordinationModelWatcherUtils _bimCoordinationModelWatcherUtils;
        private IBimCoordinationModelTypeProvider _bimCoordinationModelTypeProvider;

        public SettingsViewModel(IObjectsRepository objectsRepository, IDialogService dialogService, ISecurityService securityService, IBimSettingsProvider settingsProvider,
            IObjectModifier modifier, Guid targetObjectId, Guid shortcutId, IType targetObjectType = null, IRequestExceptionListener requestExceptionListener = null, IServerManagerService serverManagerService = null)
        {
            _objectsRepository = objectsRepository;
            _dialogService = dialogService;
            _dialogService = dialogService;
            _securityService = securityService;
            _modifier = modifier;
            _requestExceptionListener = requestExceptionListener;
            // One listener on the dialog dispatcher is shared by the watcher utilities and the
            // type provider, which the viewer commands use to find coordination models.
            var notificationContainer = new DispatchExceptionListener(_dialogService.Dispatcher);
            _bimCoordinationModelWatcherUtils = new BimCoordinationModelWatcherUtils(_objectsRepository, _dialogService.Dispatcher, notificationContainer);
            _bimCoordinationModelTypeProvider = new BimCoordinationModelObjectChangeWatcher(_objectsRepository, notificationContainer, _bimCoordinationModelWatcherUtils);

            var settingsService = new CommonSettingsService(settingsProvider);
            _settingsSerializer = new ParsingSettingsSerializer();

            TabItems = new ObservableCollection<SettingsPartViewModel>();
            // Only the global settings object gets the common section and no header; every other
            // target gets the header and no common section.
            if (targetObjectId == BimGlobalSettings.SettingsObjectId)
            {
                TabItems.Add(new CommonSettingsViewModel(objectsRepository, modifier, dialogService, securityService, _settingsSerializer, settingsService, _requestExceptionListener, serverManagerService));
            }
            else
            {
                InitHeader(targetObjectId, shortcutId);
            }

            TabItems.Add(new MeshProcessorSettingsViewModel(objectsRepository, modifier, dialogService, securityService, _settingsSerializer, targetObjectId, targetObjectType));

            // The first tab is either the common section or the mesh section, and it receives the
            // server component group header.
            TabItems.First().GroupHeaderText = Resources.BimServerComponentName;
            // This call is not awaited, so converter tabs arrive after the constructor returns;
            // TabItems is observable, so the view still shows them.
            GetConverterSettings(targetObjectId);

            Title = _objectsRepository.GetType("bim_settings").Title;
            // Setting the index also calls OnActivated on the first tab; TabItems is never empty
            // here because the mesh section is always added.
            SelectedIndex = 0;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public bool IsTabSelected
        {
            get { return _isTabSelected; }
            set
            {
                if (_isTabSelected == value)
                {
                    return;
                }
                _isTabSelected = value;
                NotifyOfPropertyChange(nameof(IsTabSelected));
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it; every exception inside is caught and
        /// passed to OnError.
        /// </summary>
        async void GetConverterSettings(Guid targetObjectId)
        {
            try
            {
            var globalSettingsObj = await _objectsRepository.GetObjectAsync(BimGlobalSettings.SettingsObjectId, new ContextDispatcher(Application.Current.Dispatcher));
            var targetObject = await _objectsRepository.GetObjectAsync(targetObjectId, new ContextDispatcher(Application.Current.Dispatcher));
            // A found extension limits the converter sections to that one format.
            var fileExt = await GetSourceFileExt(targetObject);

            if (fileExt != null)
            {
                PopulateConverterViewModels(fileExt, targetObject, globalSettingsObj);
            }
            else
            {
                // With no source extension, each global attribute whose key ends in
                // _converter_config adds the sections for its format.
                foreach (var pair in globalSettingsObj.Attributes.Where(a => a.Key.EndsWith("_converter_config")))
                {
                    // The format is the key text before the first underscore; for example, the key
                    // ifc_converter_config gives ifc.
                    fileExt = pair.Key.Substring(0, pair.Key.IndexOf('_'));
                    PopulateConverterViewModels(fileExt, targetObject, globalSettingsObj);
                }
            }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Adds one tab per setting in the descriptor. Only the first tab gets the converter title
        /// as group header and a separator, so each converter forms one visual group. With no
        /// stored config the descriptor is null and nothing is added.
        /// </summary>
        private void PopulateConverterViewModels(string fileExt, IDataObject targetObject, IDataObject globalSettingsObj)
        {
            var descriptor = GetSupportedSettings(globalSettingsObj, fileExt);
            if (descriptor == null)
                return;

            var isFirst = true;
            foreach (var setting in descriptor.Settings)
            {
                var converterSettingsViewModel = new ConverterSettingsViewModel(_objectsRepository, _modifier, _dialogService, _securityService, _settingsSerializer, targetObject.Id, setting, fileExt);
                if (isFirst)
                {
                    converterSettingsViewModel.GroupHeaderText = descriptor.ConverterTitle;
                    converterSettingsViewModel.ShowSeparator = true;
                    isFirst = false;
                }
                TabItems.Add(converterSettingsViewModel);
            }
        }

        private ConverterGlobalSettingsDescriptor GetSupportedSettings(IDataObject globalSettingsObj, string fileExt)
        {
            // The config is stored on the global settings object as serialized text under the key
            // extension plus _converter_config.
            if (globalSettingsObj.Attributes.TryGetValue(fileExt + "_converter_config", out var converterConfigObj))
            {
                return ConverterSettingsSerializer.Deserialize(converterConfigObj.ToString());
            }

            return null;
        }

        /// <summary>
        /// Follows two relations: from the model part to its parent through
        /// ModelPartParentModelPart, then from the parent to its base model through
        /// BimCoordinationModelBaseModel. It returns the extension of the base model's $Title
        /// without the dot; for example, house.ifc gives ifc. A missing relation, object or title
        /// returns null.
        /// </summary>
        async Task<string> GetSourceFileExt(IDataObject modelPart)
        {
            var relation = modelPart.Relations.FirstOrDefault(r => r.Type == ObjectRelationType.ModelPartParentModelPart);
            if (relation == null)
            {
                return null;
            }
            var modelPartParent = await _objectsRepository.GetObjectAsync(relation.TargetId, new ContextDispatcher(Application.Current.Dispatcher));
            var baseModelRelataion = modelPartParent?.Relations.FirstOrDefault(r => r.Type == ObjectRelationType.BimCoordinationModelBaseModel);
            if (baseModelRelataion == null)
            {
                return null;
            }
            var baseModel = await _objectsRepository.GetObjectAsync(baseModelRelataion.TargetId, new ContextDispatcher(Application.Current.Dispatcher));

            if (baseModel == null || !baseModel.Attributes.ContainsKey("$Title"))
            {
                return null;
            }

            return Path.GetExtension(baseModel.Attributes["$Title"].ToString()).TrimStart(new char[]{'.'});
        }

        /// <summary>
        /// Started from the constructor without awaiting: ShowHeader turns on at once, while
        /// TargetObject, the shortcut and the date are filled in when loading finishes.
        /// </summary>
        private async void InitHeader(Guid targetObjectId, Guid shortcutId)
        {
            ShowHeader = true;
            try
            {
            var targetObject = await _objectsRepository.GetObjectAsync(targetObjectId, new ContextDispatcher(Application.Current.Dispatcher));
            TargetObject = targetObject;
            // A Guid.Empty shortcut id leaves _shortcut null, so the viewer commands use the
            // target object instead.
            if (shortcutId != Guid.Empty)
            {
                targetObject = await _objectsRepository.GetObjectAsync(shortcutId, new ContextDispatcher(Application.Current.Dispatcher));
            }
            else
            {
                targetObject = null;
            }
            _shortcut = targetObject;

            // The creation time is converted to local time for the header.
            ObjectDate = TargetObject.Created.ToLocalTime();
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Each read of this property creates a new command. It does nothing until TargetObject has
        /// loaded. A coordination model is opened by its own id; for any other type, the
        /// coordination model containing the node is looked up first.
        /// </summary>
        public ICommand ShowModelInViewerCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    if (TargetObject == null)
                        return;

                    // A loaded shortcut takes precedence over the target object as the node to
                    // show.
                    var selectedNode = _shortcut ?? TargetObject;
                    Guid targetId = Guid.Empty;
                    if (TargetObject.Type.Name == "bim_coordinationModel")
                    {
                        targetId = selectedNode.Id;
                    }
                    else
                    {
                        var externalModel = await _bimCoordinationModelWatcherUtils.FindExternalCoordinationModel(selectedNode, _bimCoordinationModelTypeProvider);
                        targetId = externalModel.Id;
                    }
                    var dictionary = new Dictionary<string, string>
                    {
                        ["id"] = targetId.ToString(),
                        ["navigationmode"] = "modelInViewer"
                    };
                    _dialogService.ShowElement(targetId, dictionary);
                });
            }
        }

        /// <summary>
        /// Resolves the model the same way as ShowModelInViewerCommand and also passes the selected
        /// node's id as modelpartshortcutids.
        /// </summary>
        public ICommand ShowModelPartInViewerCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    if (TargetObject == null)
                        return;

                    var selectedNode = _shortcut ?? TargetObject;
                    Guid targetId = Guid.Empty;

                    if (TargetObject.Type.Name == "bim_coordinationModel")
                    {
                        targetId = selectedNode.Id;
                    }
                    else
                    {
                        var externalModel = await _bimCoordinationModelWatcherUtils.FindExternalCoordinationModel(selectedNode, _bimCoordinationModelTypeProvider);
                        targetId = externalModel.Id;
                    }

                    var dictionary = new Dictionary<string, string>
                    {
                        ["id"] = targetId.ToString(),
                        ["navigationmode"] = "modelInViewer",
                        ["modelpartshortcutids"] = selectedNode.Id.ToString()
                    };
                    _dialogService.ShowElement(targetId, dictionary);
                });
            }
        }

        /// <summary>
        /// Uses TargetObject and ignores any shortcut. A coordination model opens with its own id
        /// as the part id. A folder opens its containing coordination model with the ids of all its
        /// descendants joined by commas; for example, three children give id1,id2,id3. Any other
        /// type does nothing.
        /// </summary>
        public ICommand ShowModelPartFolderInViewerCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    if (TargetObject == null)
                        return;

                    var selectedNode = TargetObject;
                    Guid targetId = Guid.Empty;

                    if (TargetObject.Type.Name == "bim_coordinationModel")
                    {
                        targetId = selectedNode.Id;
                        var dictionary = new Dictionary<string, string>
                        {
                            ["id"] = targetId.ToString(),
                            ["navigationmode"] = "modelInViewer",
                            ["modelpartshortcutids"] = selectedNode.Id.ToString()
                        };
                        _dialogService.ShowElement(targetId, dictionary);
                    }
                    else if (TargetObject.Type.Name == "bim_modelPartFolder")
                    {
                        var externalModel = await _bimCoordinationModelWatcherUtils.FindExternalCoordinationModel(selectedNode, _bimCoordinationModelTypeProvider);
                        targetId = externalModel.Id;
                        // The children are collected recursively, so parts inside nested
                        // subfolders are included.
                        var children = await _bimCoordinationModelWatcherUtils.GetModelPartFolderChildrenRecursiveAsync(selectedNode, _bimCoordinationModelTypeProvider);
                        var shortcutIds = children.Select(x => x.Id);
                        var dictionary = new Dictionary<string, string>
                        {
                            ["id"] = targetId.ToString(),
                            ["navigationmode"] = "modelInViewer",
                            ["modelpartshortcutids"] = string.Join<Guid>(",", shortcutIds)
                        };
                        _dialogService.ShowElement(targetId, dictionary);
                    }
                });
            }
        }

        public ObservableCollection<SettingsPartViewModel> TabItems
        {
            get; private set;
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// The tab at the new index is activated before the index is stored, with no equality
        /// check, so selecting the same index again activates it again. An index outside TabItems
        /// throws ArgumentOutOfRangeException from the collection indexer.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                TabItems[value].OnActivated();
                _selectedIndex = value;
                NotifyOfPropertyChange(nameof(SelectedIndex));
            }
        }

        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                _showHeader = value;
                NotifyOfPropertyChange(nameof(ShowHeader));
            }
        }

        public IDataObject TargetObject
        {
            get { return _targetObject; }
            // ModelPartIsSelected and ModelPartFolderIsSelected are derived from the target's
            // type, so they are re-notified on every change.
            set
            {
                _targetObject = value;
                NotifyOfPropertyChange(nameof(TargetObject));
                NotifyOfPropertyChange(nameof(ModelPartIsSelected));
                NotifyOfPropertyChange(nameof(ModelPartFolderIsSelected));
            }
        }

        public bool ModelPartIsSelected
        {
            get
            {
                return TargetObject != null &&
                   (TargetObject.Type.Name.Equals("bim_modelPart")
                   || TargetObject.Type.Name.Equals("bim_modelPart_other3Dmodel")
                   || TargetObject.Type.Name.Equals("bim_modelPart_pointCloud"));
            }
        }

        public bool ModelPartFolderIsSelected
        {
            get
            {
                return TargetObject != null &&
                       TargetObject.Type.Name.Equals("bim_modelPartFolder");
            }
        }

        public DateTime ObjectDate
        {
            get { return _objectDate; }
            set
            {
                _objectDate = value;
                NotifyOfPropertyChange(nameof(ObjectDate));
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                NotifyOfPropertyChange(nameof(ErrorText));
            }
        }

        /// <summary>
        /// An injected listener takes the exception and ErrorText is left unchanged; without a
        /// listener, the message is shown through ErrorText.
        /// </summary>
        public void OnError(Exception e)
        {
            if (_requestExceptionListener != null)
            {
                _requestExceptionListener.OnError(e);
                return;
            }
            ErrorText = e.Message;
        }

        /// <summary>
        /// Disposing each section cancels and releases that section's token source.
        /// </summary>
        public void Dispose()
        {
            foreach (var tabItem in TabItems)
            {
                tabItem.Dispose();
            }
        }
    }
}
