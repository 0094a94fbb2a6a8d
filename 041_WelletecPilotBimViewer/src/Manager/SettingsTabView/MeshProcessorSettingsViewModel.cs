/*
 * Backs the mesh processor settings tab for one target object, which may be the global settings
 * object or an element that inherits from it. LoadSettings looks for the settings attribute on the
 * target, then on the parent of a model part, then on the global object, and shows where the
 * values came from. Saving writes the attribute onto the target itself, so the target then
 * overrides the inherited values. ClearSettings removes that attribute so inheritance applies
 * again. Extended IFC class filtering is offered for model parts, coordination models, or when no
 * type is given.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Prism.Commands;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    public class MeshProcessorSettingsViewModel : SettingsPartViewModel
    {
        private readonly IParsingSettingsSerializer _settingsSerializer;
        private readonly IDialogService _dialogService;
        private readonly ISecurityService _securityService;
        private readonly IObjectModifier _modifier;
        /// <summary>
        /// Object whose settings are edited; comparing it with the global settings id decides
        /// whether the override and reset controls are shown.
        /// </summary>
        private readonly Guid _targetObjectId;
        private readonly IType _modelPartType;
        private readonly IType _coordinationModelType;
        /// <summary>
        /// Id of the object that GoToParentSettingsCommand opens.
        /// </summary>
        private Guid _settingsObjectId;
        private bool _useMeshProcessor;
        private SurfaceType _surfaceType;
        private double _tolerance;
        private string _ifcClasses;
        private ToleranceType _toleranceType;
        private bool _saveMeshes;

        private IDataObject _parentSettingsObject;
        private readonly DelegateCommand _goToParentSettingsCommand;
        /// <summary>
        /// Starts true; LoadSettings and edit mode then set it.
        /// </summary>
        private bool _showParentInfoHolder = true;
        private bool _showOverridenPanel;
        private bool _showExtendedIfcSettings;
        private IDataObject _targetObject;
        
        public MeshProcessorSettingsViewModel(IObjectsRepository objectsRepository,
            IObjectModifier modifier,
            IDialogService dialogService,
            ISecurityService securityService,
            IParsingSettingsSerializer settingsSerializer,
            Guid targetObjectId, 
            IType targetObjectType = null) : base(objectsRepository)
        {
            _settingsSerializer = settingsSerializer;
            _dialogService = dialogService;
            _securityService = securityService;
            _modifier = modifier;
            _targetObjectId = targetObjectId;
            _goToParentSettingsCommand = new DelegateCommand(GoToParentSettings);
            
            _modelPartType = _objectsRepository.GetType("bim_modelPart");
            _coordinationModelType = _objectsRepository.GetType("bim_coordinationModel");

            // Override information applies only to objects other than the global settings object.
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            // A null type counts as extended, so callers that pass no type get the IFC class
            // field.
            ShowExtendedIfcSettings = targetObjectType == null || targetObjectType.Id == _modelPartType.Id ||
                targetObjectType.Id == _coordinationModelType.Id;
        }
        
        private void GoToParentSettings()
        {
            // Opens the object whose settings are inherited, passing its id again as a navigation
            // parameter together with the document explorer navigation mode.
            _dialogService.ShowElement(
                _settingsObjectId,
                new Dictionary<string, string>
                {
                    { "id", _settingsObjectId.ToString() },
                    { "navigationmode", "modelInDocumentExplorer" }
                });
        }

        public IDataObject ParentSettingsObject
        {
            get => _parentSettingsObject;
            set
            {
                _parentSettingsObject = value;
                NotifyOfPropertyChange(nameof(ParentSettingsObject));
            }
        }

        public ICommand GoToParentSettingsCommand => _goToParentSettingsCommand;

        public bool ShowParentInfoHolder
        {
            get => _showParentInfoHolder;
            set
            {
                _showParentInfoHolder = value;
                NotifyOfPropertyChange(nameof(ShowParentInfoHolder));
            }
        }

        public bool UseMeshProcessor
        {
            get => _useMeshProcessor;
            set
            {
                _useMeshProcessor = value;
                NotifyOfPropertyChange(nameof(UseMeshProcessor));
            }
        }
        
        public SurfaceType SurfaceType
        {
            get => _surfaceType;
            set
            {
                _surfaceType = value;
                NotifyOfPropertyChange(nameof(SurfaceType));
            }
        }

        public ToleranceType ToleranceType
        {
            get => _toleranceType;
            set
            {
                _toleranceType = value;
                NotifyOfPropertyChange(nameof(ToleranceType));
            }
        }

        public double Tolerance
        {
            get => _tolerance;
            set
            {
                _tolerance = value;
                NotifyOfPropertyChange(nameof(Tolerance));
            }
        }

        public string IfcClasses
        {
            get => _ifcClasses;
            set
            {
                _ifcClasses = value;
                NotifyOfPropertyChange(nameof(IfcClasses));
            }
        }

        public bool SaveMeshes
        {
            get => _saveMeshes;
            set
            {
                _saveMeshes = value;
                NotifyOfPropertyChange(nameof(SaveMeshes));
            }
        }

        public bool ShowOverridenPanel
        {
            get => _showOverridenPanel;
            set
            {
                _showOverridenPanel = value;
                NotifyOfPropertyChange(nameof(ShowOverridenPanel));
            }
        }

        public bool ShowExtendedIfcSettings
        {
            get => _showExtendedIfcSettings;
            set
            {
                _showExtendedIfcSettings = value;
                NotifyOfPropertyChange(nameof(ShowExtendedIfcSettings));
            }
        }
        
        public override string ToString() => Properties.Resources.MeshProcessorSettings;

        public override void OnActivated()
        {
            IsEditMode = false;
            // LoadSettings is async void and is not awaited, so the base activation runs before
            // the values arrive.
            LoadSettings();
            base.OnActivated();
        }

        protected override void SaveSettings()
        {
            var meshSettings = new MeshProcessorSettings
            {
                AuthorId = _objectsRepository.GetCurrentPerson().Id,
                ChangedDateUtc = DateTime.UtcNow,
                UseMeshProcessor = this.UseMeshProcessor,
                SurfaceType = this.SurfaceType,
                Tolerance = this.Tolerance,
                ToleranceType = this.ToleranceType,
                SourceObjectId = _targetObjectId,
                SaveMeshes = this.SaveMeshes
            };

            // Classes are added only when the field is shown and its text is not null; otherwise
            // none are added here.
            if (ShowExtendedIfcSettings && IfcClasses != null)
            {
                // Splitting on ';' leaves an empty token after the trailing separator that
                // SetMeshSettings writes; TryParse rejects it and any other unparsable text, and
                // these are dropped without an error.
                var ifcClasses = IfcClasses.Split(new[] { ';' });
                foreach (var ifcString in ifcClasses)
                {
                    if (Enum.TryParse<IfcType>(ifcString, ignoreCase: true, out var ifcClass))
                        meshSettings.IfcClasses.Add(ifcClass);
                }
            }
            
            _modifier.Edit(_targetObject)
                .SetAttribute("bim_mesh_processor_settings", _settingsSerializer.Serialize(meshSettings));
            _modifier.Apply();

            // After a save the target holds its own attribute, so the override panel, which edit
            // mode hid, is shown again for any non-global target.
            base.SaveSettings();
            
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            SetChangeAuthor(meshSettings);
        }

        protected override void GoToEditMode()
        {
            base.GoToEditMode();
            // Hides the inherited-settings notice while editing.
            ShowParentInfoHolder = false;
        }

        protected override void Cancel()
        {
            // The reload is not awaited, so base.Cancel runs while the stored values are still
            // loading.
            LoadSettings();
            base.Cancel();
        }

        protected override void ClearSettings()
        {
            // Removing the attribute makes the target inherit again on the next load.
            _modifier.Edit(_targetObject)
                .RemoveAttribute("bim_mesh_processor_settings");
            _modifier.Apply();
            
            Author = null;
            Changed = DateTime.MinValue;

            // Defaults appear at once; the unawaited LoadSettings then replaces them with the
            // inherited values when it completes.
            ResetSettings();
            LoadSettings();
        }
        
        protected override void SwitchEditMode(bool isEdit)
        {
            base.SwitchEditMode(isEdit);
            if (isEdit)
            {
                ShowParentInfoHolder = false;
                ShowOverridenPanel = false;
                // Reset to defaults is offered only when editing the global settings object
                // itself.
                ShowResetButton = _targetObjectId == BimGlobalSettings.SettingsObjectId;
            }
            else
            {
                ShowResetButton = false;
            }
        }
        
        protected override void ResetSettings()
        {
            var defaultSettings = new MeshProcessorSettings().ToDefault();
            defaultSettings.AuthorId = _objectsRepository.GetCurrentPerson().Id;
            defaultSettings.ChangedDateUtc = DateTime.UtcNow;
            
            SetMeshSettings(defaultSettings);
        }

        private async void LoadSettings()
        {
            var targetObject = await _objectsRepository.GetObjectAsync(_targetObjectId, _dialogService.Dispatcher);
            _targetObject = targetObject;
            // Editing needs Edit access to the target and permission to change the mesh settings
            // attribute, even when the shown values come from another object.
            var hasReadAccess = _securityService.HasAccess(_targetObject, AccessLevel.Edit);
            var hasChangeAccess = _securityService.CanChangeAttribute("bim_mesh_processor_settings", _targetObject);
            HasEditRights = hasReadAccess && hasChangeAccess;

            // Example: a model part without the attribute whose parent has it resolves to the
            // parent; a coordination model without it resolves straight to the global object.
            var objectWithSettings = await GetObjectWithSettings(_targetObject, "bim_mesh_processor_settings");
            _settingsObjectId = objectWithSettings.Id;
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            
            var settings =  ReadSettings(objectWithSettings);
            SetMeshSettings(settings);

            // When the values are the target's own, the author and change time are shown;
            // otherwise the notice linking to the source object is shown.
            if (objectWithSettings.Id == _targetObjectId)
            {
                ShowParentInfoHolder = false;
                SetChangeAuthor(settings);
            }
            else 
            {
                ShowParentInfoHolder = true;
                // Fetches the source object by id again to expose it to the parent notice.
                var parentObject = await _objectsRepository.GetObjectAsync(objectWithSettings.Id, _dialogService.Dispatcher);
                ParentSettingsObject = parentObject;
            }
        }

        private MeshProcessorSettings ReadSettings(IDataObject targetObject)
        {
            // The global object may also lack the attribute, and defaults are used then.
            if (!targetObject.Attributes.ContainsKey("bim_mesh_processor_settings"))
                return new MeshProcessorSettings().ToDefault();
            var serializedSettings = targetObject.Attributes["bim_mesh_processor_settings"].ToString();
            return _settingsSerializer.DeserializeMesh(serializedSettings);
        }

        private async Task<IDataObject> GetObjectWithSettings(IDataObject targetObj, string attributeName)
        {
            if (targetObj.Attributes.ContainsKey(attributeName))
            {
                return targetObj;
            }

            // Only model parts look one level up; other types fall through to the global object.
            if (targetObj.Type.Id == _modelPartType.Id)
            {
                var targetParentObj = await _objectsRepository.GetObjectAsync(targetObj.ParentId, _dialogService.Dispatcher);
                if (targetParentObj.Attributes.ContainsKey(attributeName))
                {
                    return targetParentObj;
                }
            }

            // Returned whether or not the global object carries the attribute; ReadSettings
            // handles the missing case.
            return await _objectsRepository.GetObjectAsync(BimGlobalSettings.SettingsObjectId, _dialogService.Dispatcher);
        }

        private void SetMeshSettings(MeshProcessorSettings settings)
        {
            // Replaces the id that LoadSettings assigned with the source id stored in the
            // settings, which is the id GoToParentSettings opens.
            _settingsObjectId = settings.SourceObjectId;
            UseMeshProcessor = settings.UseMeshProcessor;
            SurfaceType = settings.SurfaceType;
            ToleranceType = settings.ToleranceType;
            Tolerance = settings.Tolerance;
            SaveMeshes = settings.SaveMeshes;

            // An empty class list clears the IfcClasses text.
            if (!settings.IfcClasses.Any())
            {
                IfcClasses = string.Empty;
            }
            else
            {
                // Example: classes A and B become "A;", a line break, then "B;": one class per
                // line, each followed by a separator.
                IfcClasses = string.Join(";" + Environment.NewLine, settings.IfcClasses) + ";";
            }
        }
    }
}
